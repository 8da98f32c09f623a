// Stand-in for MeshSerializer: reads a mesh from a small binary format of the stand-in's own.
// Format (little-endian): int32 vertexCount, int32 indexCount, vertexCount x (float x, y, z),
// vertexCount x (float u, v), indexCount x int32 triangle index. Trailing bytes are ignored;
// truncated data (or counts the data cannot hold) throws EndOfStreamException.
using System.IO;
using UnityEngine;

public static class MeshSerializer
{
	public static Mesh ReadMeshFromWWW(WWW www)
	{
		return ReadMesh(www.bytes);
	}

	public static Mesh ReadMesh(byte[] bytes)
	{
		var reader = new BinaryReader(new MemoryStream(bytes));
		int vertexCount = reader.ReadInt32();
		int indexCount = reader.ReadInt32();
		if (vertexCount < 0 || indexCount < 0 || 8 + vertexCount * 20L + indexCount * 4L > bytes.Length)
			throw new EndOfStreamException("Mesh data is truncated.");
		var vertices = new Vector3[vertexCount];
		for (int i = 0; i < vertexCount; i++)
			vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		var uv = new Vector2[vertexCount];
		for (int i = 0; i < vertexCount; i++)
			uv[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
		var triangles = new int[indexCount];
		for (int i = 0; i < indexCount; i++)
			triangles[i] = reader.ReadInt32();
		var mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		return mesh;
	}
}
