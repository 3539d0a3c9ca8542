/*
 * Holds the large map's viewport as a UV rectangle and updates it from the mouse on frames the
 * presenter allows. Tick stops while text input or chat has focus, or while the mouse is over the
 * controls or outside the map. Otherwise it applies wheel zoom around the cursor, left-drag
 * panning, click detection on release and right-click deletion, then clamps the result. Center
 * only flags a refit, which FollowOpening applies the next time the map is open using the caller's
 * fit function.
 */
using System;
using UnityEngine;

namespace DungeonGuide
{
    internal sealed class MapViewportController
    {
        public Rect Viewport { get; private set; } = new Rect(0, 0, 1, 1);
        private Vector2 _lastMouse;
        private Vector2 _dragOrigin;
        private bool _dragging;
        /// <summary>
        /// True at start, so the first opening fits the floor.
        /// </summary>
        private bool _centerPending = true;

        public void Center()
        {
            _centerPending = true;
            _dragging = false;
        }

        public void SuspendInput() => _dragging = false;

        public void FollowOpening(Func<Rect> fitFloor, bool open)
        {
            if (open && _centerPending)
            {
                Viewport = fitFloor();
                _centerPending = false;
            }
        }

        public void Tick(NativeMapLayer layer, RectTransform controls, DungeonSession session,
            MapViewState state, MapTextureRenderer renderer, MapTargetSelector targets)
        {
            // Cancelling the drag here keeps a button release during typing from counting as a
            // click.
            if (TextInput.IsVisible() || Chat.instance && Chat.instance.HasFocus())
            {
                _dragging = false;
                return;
            }

            Vector2 mouse = Input.mousePosition;
            if (RectTransformUtility.RectangleContainsScreenPoint(controls, mouse, null)
                || !layer.Contains(mouse))
            {
                _dragging = false;
                return;
            }

            var viewport = Zoom(layer, mouse);
            Drag(layer, mouse, ref viewport);
            // Clicks and deletions use the width after this frame's zoom and drag, so the hit
            // radius matches the viewport being shown.
            FinishDrag(layer, session, state, renderer, targets, mouse, viewport.width);
            if (Input.GetMouseButtonUp(1))
            {
                targets.Delete(layer, session, renderer, mouse, viewport.width);
            }

            // The viewport may overhang by 0.1 on each side: width 0.5 allows x from -0.1 to 0.6,
            // width 1 allows -0.1 to 0.1.
            viewport.x = Mathf.Clamp(viewport.x, -0.1f, 1.1f - viewport.width);
            viewport.y = Mathf.Clamp(viewport.y, -0.1f, 1.1f - viewport.height);
            Viewport = viewport;
        }

        private Rect Zoom(NativeMapLayer layer, Vector2 mouse)
        {
            var viewport = Viewport;
            var scroll = Input.mouseScrollDelta.y;
            if (Mathf.Abs(scroll) > 0.01f)
            {
                var focus = layer.MouseUV(mouse);
                // Each step in shrinks the width by 0.83 and each step out grows it by 1.2,
                // clamped to 0.12 to 1; the new square is centred on the cursor's UV, for example
                // focus (0.3, 0.6) at width 1 scrolling in gives a 0.83 square starting at
                // (-0.115, 0.185).
                var size = Mathf.Clamp(viewport.width * (scroll > 0f ? 0.83f : 1.2f), 0.12f, 1f);
                viewport = new Rect(focus.x - size / 2f, focus.y - size / 2f, size, size);
            }

            return viewport;
        }

        private void Drag(NativeMapLayer layer, Vector2 mouse, ref Rect viewport)
        {
            if (Input.GetMouseButtonDown(0))
            {
                _dragging = true;
                _lastMouse = _dragOrigin = mouse;
            }

            if (_dragging && Input.GetMouseButton(0))
            {
                // The pixel delta becomes a fraction of the image rect, scaled by the viewport
                // width, so the map follows the cursor at any zoom. It is subtracted so that
                // dragging right moves the view left, and Max(1) guards a collapsed rect.
                var delta = mouse - _lastMouse;
                var rt = layer.ImageRect.rect;
                viewport.position -= new Vector2(
                    delta.x / Mathf.Max(1f, rt.width),
                    delta.y / Mathf.Max(1f, rt.height)) * viewport.width;
                _lastMouse = mouse;
            }
        }

        private void FinishDrag(NativeMapLayer layer, DungeonSession session, MapViewState state,
            MapTextureRenderer renderer, MapTargetSelector targets, Vector2 mouse, float width)
        {
            if (_dragging && Input.GetMouseButtonUp(0))
            {
                _dragging = false;
                // A release within 6 pixels of the press counts as a click; anything farther was a
                // pan.
                if (Vector2.Distance(_dragOrigin, mouse) < 6f)
                {
                    targets.Click(layer, session, state, renderer, mouse, width);
                }
            }
        }
    }
}
