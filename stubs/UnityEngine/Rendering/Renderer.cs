// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer and MaterialPropertyBlock: a renderer keeps
// its enabled flag, materials (reading `material(s)` gives the renderer its own copies, as Unity does), shadow
// settings and property block, and reports world bounds from its mesh and transform. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] Rendering.ShadowCastingMode m_CastShadows = Rendering.ShadowCastingMode.On;
        bool[] owned = new bool[0];
        MaterialPropertyBlock block;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public Rendering.ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
        public bool castShadows
        {
            get { return shadowCastingMode != Rendering.ShadowCastingMode.Off; }
            set { shadowCastingMode = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value, false); }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); owned = new bool[m_Materials.Length]; }
        }
        // As Unity: the first read gives this renderer its own copy of a shared material (an empty slot gets a new
        // blank material).
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) SetFirst(new Material(), true);
                Own(0);
                return m_Materials[0];
            }
            set { SetFirst(value, true); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); owned = new bool[m_Materials.Length]; for (int i = 0; i < owned.Length; i++) owned[i] = true; }
        }

        void SetFirst(Material m, bool own)
        {
            if (m_Materials.Length == 0) { m_Materials = new Material[1]; owned = new bool[1]; }
            if (owned.Length != m_Materials.Length) owned = new bool[m_Materials.Length];
            m_Materials[0] = m; owned[0] = own;
        }
        void Own(int i)
        {
            if (owned.Length != m_Materials.Length) owned = new bool[m_Materials.Length];
            if (owned[i] || m_Materials[i] == null) return;
            var copy = new Material(m_Materials[i]);
            copy.name = m_Materials[i].name + " (Instance)";
            m_Materials[i] = copy; owned[i] = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties == null ? null : properties.Copy(); }

        /// The world-space box of what this renderer shows: its local box through the transform.
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds();
                Vector3 lo = local.min, hi = local.max;
                var b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
        internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            var f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void AddTexture(string name, Texture value) { values[name] = value; }

        internal MaterialPropertyBlock Copy()
        {
            var c = new MaterialPropertyBlock();
            foreach (var kv in values) c.values[kv.Key] = kv.Value;
            return c;
        }
    }
}
