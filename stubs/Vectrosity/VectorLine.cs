// Stand-in for Vectrosity: VectorLine and Joins kept as data; nothing is drawn.
using UnityEngine;

namespace Vectrosity
{
	public enum Joins { Weld, None }

	public class VectorLine
	{
		public Color color;
		public Vector3[] points3;
		public Joins joins = Joins.None;
		public float maxWeldDistance;
		public float lineWidth = 1f;

		public static VectorLine SetLine3D(Color color, params Vector3[] points)
		{
			return new VectorLine { color = color, points3 = points };
		}

		public static void Destroy(ref VectorLine line)
		{
			line = null;
		}
	}
}
