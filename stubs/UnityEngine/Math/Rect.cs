// Stand-in for UnityEngine's maths type Rect: an axis-aligned 2D rectangle, (x, y) its min corner.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float m_XMin, m_YMin, m_Width, m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x; m_YMin = y; m_Width = width; m_Height = height;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) =>
            new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public void Set(float x, float y, float width, float height)
        {
            m_XMin = x; m_YMin = y; m_Width = width; m_Height = height;
        }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }

        // Setting a min keeps the max where it was, as in Unity.
        public float xMin { get => m_XMin; set { float xmax = xMax; m_XMin = value; m_Width = xmax - m_XMin; } }
        public float yMin { get => m_YMin; set { float ymax = yMax; m_YMin = value; m_Height = ymax - m_YMin; } }
        public float xMax { get => m_Width + m_XMin; set => m_Width = value - m_XMin; }
        public float yMax { get => m_Height + m_YMin; set => m_Height = value - m_YMin; }

        // Only x and y count; min edges inclusive, max edges exclusive, as in Unity.
        public bool Contains(Vector3 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
