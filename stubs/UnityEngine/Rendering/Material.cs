// Stand-in for UnityEngine.Material, Texture, Texture2D, Sprite and RenderingPath: a material keeps the values set
// on it (colour, main texture, named properties); a texture keeps its size. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Material : Object
    {
        [SerializeField] List<string> m_Names = new List<string>();
        [SerializeField] List<object> m_Values = new List<object>();

        // A blank material with a blank texture (a placeholder where the game's art would be, or a renderer's
        // empty slot).
        internal Material() { mainTexture = new Texture2D(); }
        public Material(Material source)
        {
            name = source.name;
            m_Names.AddRange(source.m_Names);
            m_Values.AddRange(source.m_Values);
        }

        public Texture mainTexture { get { return Get("_MainTex") as Texture; } set { Set("_MainTex", value); } }

        object Get(string property)
        {
            int i = m_Names.IndexOf(property);
            return i < 0 ? null : m_Values[i];
        }
        void Set(string property, object value)
        {
            int i = m_Names.IndexOf(property);
            if (i < 0) { m_Names.Add(property); m_Values.Add(value); } else m_Values[i] = value;
        }
    }

    public class Texture : Object
    {
        [SerializeField] int m_Width, m_Height;

        /// The size of a blank texture that stands where an image of the game's art would be.
        internal const int BlankSize = 64;

        public Texture() : this(BlankSize, BlankSize) { }
        internal Texture(int width, int height) { m_Width = width; m_Height = height; }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() : base(BlankSize, BlankSize) { }
        public Texture2D(int width, int height) : base(width, height) { }
    }

    public sealed class Sprite : Object { }
}
