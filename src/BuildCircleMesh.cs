using UnityEngine;

/// <summary>
/// Builds a ring segment from startAngle to endAngle (degrees, clockwise from the top) into the
/// MeshFilter on this object, again whenever either angle changes.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class BuildCircleMesh : MonoBehaviour
{
	public float startAngle = 0f;
	public float endAngle = 360f;
	private const float innerRadius = 0.8f;
	private const float outerRadius = 1f;

	private float builtStartAngle = float.NaN;
	private float builtEndAngle = float.NaN;
	private Mesh circleMesh;

	void LateUpdate()
	{
		if (startAngle != builtStartAngle || endAngle != builtEndAngle)
		{
			Rebuild();
		}
	}

	private void Rebuild()
	{
		builtStartAngle = startAngle;
		builtEndAngle = endAngle;

		// One quad per 10 degrees at most; an empty range gives an empty mesh.
		float sweep = Mathf.Max(endAngle - startAngle, 0f);
		int segments = Mathf.Max(1, Mathf.CeilToInt(sweep / 10f));
		Vector3[] vertices = new Vector3[(segments + 1) * 2];
		int[] triangles = new int[sweep > 0f ? segments * 6 : 0];

		for (int i = 0; i <= segments; i++)
		{
			float angle = (startAngle + sweep * i / segments) * Mathf.Deg2Rad;
			Vector3 direction = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f);
			vertices[i * 2] = direction * innerRadius;
			vertices[i * 2 + 1] = direction * outerRadius;
		}
		for (int i = 0; i < triangles.Length / 6; i++)
		{
			int v = i * 2;
			triangles[i * 6] = v;
			triangles[i * 6 + 1] = v + 1;
			triangles[i * 6 + 2] = v + 3;
			triangles[i * 6 + 3] = v;
			triangles[i * 6 + 4] = v + 3;
			triangles[i * 6 + 5] = v + 2;
		}

		if (circleMesh != null)
		{
			Destroy(circleMesh);
		}
		circleMesh = new Mesh();
		circleMesh.name = "CircleMesh";
		circleMesh.vertices = vertices;
		circleMesh.triangles = triangles;
		circleMesh.RecalculateBounds();
		GetComponent<MeshFilter>().mesh = circleMesh;
	}
}
