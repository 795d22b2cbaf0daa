// Stand-in for UnityEngine.Mesh and MeshFilter: a mesh keeps its vertices, uvs, colours and triangles (as Unity,
// the arrays are copied in and out and checked against the vertex count) and works out its bounds and normals.
// Nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] verts = new Vector3[0];
        [SerializeField] Vector3[] norms = new Vector3[0];
        [SerializeField] Vector2[] uv1 = new Vector2[0];
        [SerializeField] Vector2[] uv2s = new Vector2[0];
        [SerializeField] Color[] cols = new Color[0];
        [SerializeField] int[] tris = new int[0];
        [SerializeField] Bounds box;

        public Mesh() { }

        public int vertexCount { get { return verts.Length; } }
        public Bounds bounds { get { return box; } set { box = value; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                var v = value ?? new Vector3[0];
                if (v.Length < MaxIndex() + 1) { Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array."); return; }
                verts = (Vector3[])v.Clone();
                if (uv1.Length != verts.Length) uv1 = new Vector2[0];
                if (uv2s.Length != verts.Length) uv2s = new Vector2[0];
                if (cols.Length != verts.Length) cols = new Color[0];
                if (norms.Length != verts.Length) norms = new Vector3[0];
                RecalculateBounds();
            }
        }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uv1.Clone(); } set { uv1 = PerVertex(value, "uv") ?? uv1; } }
        public Vector2[] uv2 { get { return (Vector2[])uv2s.Clone(); } set { uv2s = PerVertex(value, "uv2") ?? uv2s; } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = PerVertex(value, "colors") ?? cols; } }
        public int[] triangles
        {
            get { return (int[])tris.Clone(); }
            set
            {
                var t = value ?? new int[0];
                if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                foreach (var i in t)
                    if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                tris = (int[])t.Clone();
                RecalculateBounds();
            }
        }

        // As Unity: a per-vertex array must match the vertex count (an empty one clears it).
        T[] PerVertex<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != verts.Length) { Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array."); return null; }
            return (T[])value.Clone();
        }

        int MaxIndex() { int m = -1; foreach (var i in tris) if (i > m) m = i; return m; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            box = b;
        }

        // Each vertex's normal is the normalised sum of the face normals of the triangles that use it.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], e1 = verts[tris[i + 1]] - a, e2 = verts[tris[i + 2]] - a;
                var f = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh { get { return shared; } set { shared = value; instanced = false; } }
        // As Unity: reading mesh gives this filter its own copy of a shared mesh, once.
        public Mesh mesh
        {
            get
            {
                if (shared == null) return null;
                if (!instanced) { var copy = Instantiate(shared); copy.name = shared.name + " Instance"; shared = copy; instanced = true; }
                return shared;
            }
            set { shared = value; instanced = value != null; }
        }
    }
}
