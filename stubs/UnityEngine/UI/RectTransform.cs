// Stand-in for UnityEngine.RectTransform and Canvas. A RectTransform takes the place of its object's Transform
// (as in Unity); its anchors and pivot stay at the centre of the parent, so anchoredPosition is the local
// position's x and y. sizeDelta is the rectangle's size (100 x 100 when added, as Unity).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r) sizeDelta = r.sizeDelta;
        }

        /// The rectangle's corners in world space (lower left, upper right).
        internal void WorldCorners(out Vector3 lo, out Vector3 hi)
        {
            var h = new Vector3(sizeDelta.x * 0.5f, sizeDelta.y * 0.5f, 0f);
            lo = TransformPoint(new Vector3(-h.x, -h.y, 0f));
            hi = TransformPoint(h);
        }
    }

    public sealed class Canvas : Behaviour { }
}
