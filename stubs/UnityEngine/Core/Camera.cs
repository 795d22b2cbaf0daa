// Stand-in for UnityEngine.Camera: screen/world maths of an orthographic (or simple perspective) camera that
// looks down +z without rotation, within its viewport rect, as the game's 2D scenes use it. Camera.main is the
// active camera tagged MainCamera.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public Color backgroundColor;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);      // the viewport, in parts of the screen
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

        public static Camera main
        {
            get
            {
                return GameObject.AllActive().Where(g => g.tag == "MainCamera")
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }
        public float aspect { get { return rect.width * Screen.width / (rect.height * Screen.height); } }
        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        float Left { get { return rect.x * Screen.width; } }
        float Bottom { get { return rect.y * Screen.height; } }

        float HalfHeightAt(float dist)
        {
            return orthographic ? orthographicSize : dist * (float)System.Math.Tan(fieldOfView * 0.5 * System.Math.PI / 180);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            float h = HalfHeightAt(p.z);
            return new Vector3(c.x + ((p.x - Left) / pixelWidth * 2f - 1f) * h * aspect, c.y + ((p.y - Bottom) / pixelHeight * 2f - 1f) * h, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position;
            float d = w.z - c.z, h = HalfHeightAt(d);
            return new Vector3(Left + ((w.x - c.x) / (h * aspect) + 1f) * 0.5f * pixelWidth, Bottom + ((w.y - c.y) / h + 1f) * 0.5f * pixelHeight, d);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) { return ScreenToWorldPoint(new Vector3(Left + v.x * pixelWidth, Bottom + v.y * pixelHeight, v.z)); }
        public Vector3 WorldToViewportPoint(Vector3 w) { var s = WorldToScreenPoint(w); return new Vector3((s.x - Left) / pixelWidth, (s.y - Bottom) / pixelHeight, s.z); }
        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
            var far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }
}
