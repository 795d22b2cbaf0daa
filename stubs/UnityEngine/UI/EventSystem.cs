// Stand-in for UnityEngine.EventSystems: the EventSystem turns a tap (a touch that begins and ends on the same
// object) into OnPointerClick, as Unity's does: the topmost Graphic under the point (the last one in hierarchy
// order) is hit, and the nearest object from it upwards with an IPointerClickHandler gets the click. A Graphic's
// area is its RectTransform's rectangle, taken to the screen through the main camera. The EventSystem object is
// made (and kept across scenes) when the first Graphic is.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        readonly Dictionary<int, GameObject> pressed = new Dictionary<int, GameObject>();

        internal static void Ensure()
        {
            if (current) return;
            var go = new GameObject("EventSystem");
            DontDestroyOnLoad(go);
            current = go.AddComponent<EventSystem>();
        }

        void Update()
        {
            foreach (var t in Input.touches)
            {
                if (t.phase == TouchPhase.Began) { pressed[t.fingerId] = ClickHandlerAt(t.position); continue; }
                if (t.phase != TouchPhase.Ended) continue;
                GameObject down;
                if (!pressed.TryGetValue(t.fingerId, out down)) continue;
                pressed.Remove(t.fingerId);
                if (down == null || ClickHandlerAt(t.position) != down) continue;
                var data = new PointerEventData { position = t.position, pointerPress = down };
                foreach (var h in down.GetComponents<IPointerClickHandler>())
                    if (!(h is Behaviour b) || b.isActiveAndEnabled) h.OnPointerClick(data);
            }
        }

        static GameObject ClickHandlerAt(Vector2 screen)
        {
            Graphic top = null;
            foreach (var root in GameObject.Roots())
                foreach (var g in root.GetComponentsInChildren<Graphic>())
                    if (g.enabled && Contains(g, screen)) top = g;
            for (var t = top != null ? top.transform : null; t != null; t = t.parent)
                if (t.GetComponents<IPointerClickHandler>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }

        static bool Contains(Graphic g, Vector2 screen)
        {
            var rt = g.transform as RectTransform;
            if (rt == null) return false;
            Vector3 lo, hi;
            rt.WorldCorners(out lo, out hi);
            var cam = Camera.main;
            if (cam != null) { lo = cam.WorldToScreenPoint(lo); hi = cam.WorldToScreenPoint(hi); }
            return screen.x >= Mathf.Min(lo.x, hi.x) && screen.x <= Mathf.Max(lo.x, hi.x)
                && screen.y >= Mathf.Min(lo.y, hi.y) && screen.y <= Mathf.Max(lo.y, hi.y);
        }
    }
}
