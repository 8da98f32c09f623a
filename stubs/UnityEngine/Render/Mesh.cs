// Stand-in for the Unity engine (UnityEngine): Mesh, MeshFilter, Renderer, MeshRenderer, LineRenderer,
// TextMesh, Font, PrimitiveType and GameObject.CreatePrimitive. Geometry is kept as data; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];

        // As in Unity, the arrays are copied in and out.
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set { _triangles = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        Mesh instance;

        // The first read of mesh makes this filter its own copy of a shared mesh, as in Unity; a mesh
        // assigned through mesh is used as this filter's own.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ReferenceEquals(sharedMesh, instance))
                {
                    string name = sharedMesh.name;
                    instance = (Mesh)Instantiate(sharedMesh);
                    instance.name = name + " Instance";
                    sharedMesh = instance;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; instance = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        Material instance;

        // The first read of material makes an instance copy of the shared material, as in Unity.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, instance))
                {
                    instance = new Material(sharedMaterial);
                    instance.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = instance;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        // World axis-aligned box of the MeshFilter's mesh.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null
                    ? filter.sharedMesh.bounds.ToWorld(transform) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        [SerializeField] Vector3[] positions = new Vector3[0];

        public void SetVertexCount(int count) => Array.Resize(ref positions, count);
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public int positionCount => positions.Length;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public enum TextAlignment { Left, Center }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class Font : Object
    {
        public Material material;
    }

    // Unity gives a TextMesh a MeshRenderer.
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text;
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public TextAlignment alignment;
        public TextAnchor anchor;
        public Color color = Color.white;

        internal override void OnAttach()
        {
            if (GetComponent<Renderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }

    public enum PrimitiveType { Quad = 5 }

    public partial class GameObject
    {
        // Only the quad: a 1x1 mesh in the XY plane facing -Z, with MeshFilter, MeshRenderer and BoxCollider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject("Quad");
            var mesh = new Mesh();
            mesh.name = "Quad";
            mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) };
            mesh.triangles = new[] { 0, 1, 2, 1, 0, 3 };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
