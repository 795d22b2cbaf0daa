// Stand-in for UnityEngine.TextMesh and TextAlignment: the text, colour and alignment the game sets and reads; as in
// Unity, a TextMesh brings its MeshRenderer. Nothing is drawn.
namespace UnityEngine
{
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] TextAlignment m_Alignment = TextAlignment.Left;

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public TextAlignment alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    }
}
