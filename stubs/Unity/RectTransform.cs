// Stand-in for Unity's RectTransform and RectTransformUtility (not the real engine): a rect that follows anchors, offsets and parent; the root is the screen.
namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        /// <summary>
        /// Screen placement comes from walking up the parent rects to the screen, using anchors,
        /// pivot, anchored position and scale but never rotation, which Unity applies.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                var parentSize = ParentRect.size;
                var size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // The pivot's point on the screen and the scale from this rect's units to screen pixels.
        internal void ScreenFrame(out Vector2 pivotPoint, out Vector2 scale)
        {
            Rect parentRect; Vector2 parentPivot, parentScale;
            if (parent is RectTransform p) { p.ScreenFrame(out parentPivot, out parentScale); parentRect = p.rect; }
            else { parentRect = new Rect(0f, 0f, Screen.width, Screen.height); parentPivot = Vector2.zero; parentScale = Vector2.one; }
            var anchorLo = parentRect.min + Vector2.Scale(parentRect.size, anchorMin);
            var anchorHi = parentRect.min + Vector2.Scale(parentRect.size, anchorMax);
            var local = anchorLo + Vector2.Scale(anchorHi - anchorLo, pivot) + anchoredPosition;
            pivotPoint = parentPivot + Vector2.Scale(local, parentScale);
            scale = Vector2.Scale(parentScale, localScale);
        }

        internal Rect ScreenRect()
        {
            ScreenFrame(out var pivotPoint, out var scale);
            var r = rect;
            return new Rect(pivotPoint + Vector2.Scale(r.min, scale), Vector2.Scale(r.size, scale));
        }
    }

    public static partial class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // The camera argument is ignored, so every rect is placed as on an overlay canvas;
            // Unity projects through the camera for camera and world canvases.
            var r = rect.ScreenRect();
            return screenPoint.x >= r.xMin && screenPoint.x <= r.xMax && screenPoint.y >= r.yMin && screenPoint.y <= r.yMax;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            rect.ScreenFrame(out var pivotPoint, out var scale);
            var d = screenPoint - pivotPoint;
            localPoint = new Vector2(d.x / scale.x, d.y / scale.y);
            return true;
        }
    }

    public partial class Camera : Behaviour { }
}
