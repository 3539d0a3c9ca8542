/*
 * Overlays the game's map image with a square floor-plan image and a marker image that share one
 * UV viewport. The constructor builds a full-size background under the original image's transform,
 * a centred square for the plan with a stretched marker child, remembers each chrome object's
 * CanvasGroup alpha, and starts inactive. Show toggles the layer and applies the viewport to both
 * images. It also fades the chrome to zero while shown, restores the remembered alpha when hidden,
 * and sizes the square to the shorter side. MouseUV maps screen points into the same UV space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonGuide
{
    internal sealed class NativeMapLayer : IDisposable
    {
        private readonly RectTransform _root;
        private readonly RawImage _image;
        private readonly RawImage _markers;
        /// <summary>
        /// Chrome CanvasGroups with their alpha at construction, which Show restores when hiding.
        /// </summary>
        private readonly List<(CanvasGroup Group, float Alpha)> _hidden =
            new List<(CanvasGroup, float)>();

        public Rect Viewport { get; private set; } = new Rect(0, 0, 1, 1);
        public RectTransform ImageRect => _image.rectTransform;

        public NativeMapLayer(RawImage original, Texture texture, Texture markers,
            IEnumerable<GameObject> chrome)
        {
            _root = NativeUi.Rect("DungeonGuideLayer", original.transform);
            _root.anchorMin = Vector2.zero;
            _root.anchorMax = Vector2.one;
            _root.sizeDelta = Vector2.zero;
            var background = _root.gameObject.AddComponent<Image>();
            background.color = MapPalette.MapBackground;
            // None of the layer's images are raycast targets, so they do not block UI raycasts
            // meant for other elements.
            background.raycastTarget = false;
            var square = NativeUi.Rect("FloorPlan", _root);
            // Centred anchors and pivot let Show size the square through sizeDelta alone.
            square.anchorMin = square.anchorMax = square.pivot = new Vector2(0.5f, 0.5f);
            _image = square.gameObject.AddComponent<RawImage>();
            _image.texture = texture;
            _image.raycastTarget = false;
            var markerSurface = NativeUi.Rect("Markers", square);
            markerSurface.anchorMin = Vector2.zero;
            markerSurface.anchorMax = Vector2.one;
            markerSurface.sizeDelta = Vector2.zero;
            _markers = markerSurface.gameObject.AddComponent<RawImage>();
            _markers.texture = markers;
            _markers.raycastTarget = false;
            RememberChrome(chrome);
            _root.gameObject.SetActive(false);
        }

        public void SetSurface(Texture texture) => _image.texture = texture;

        public void Show(bool enabled, Rect viewport)
        {
            // Destroyed Unity objects test false, so Show does nothing after the layer is torn
            // down.
            if (!_root || !_image)
            {
                return;
            }

            _root.gameObject.SetActive(enabled);
            Viewport = viewport;
            _image.uvRect = viewport;
            _markers.uvRect = viewport;
            foreach (var item in _hidden)
            {
                if (item.Group)
                {
                    item.Group.alpha = enabled ? 0f : item.Alpha;
                }
            }

            if (enabled)
            {
                // Recomputed on every shown frame, so the square follows changes in the root's
                // size.
                var rt = _root.rect;
                var side = Mathf.Min(rt.width, rt.height);
                _image.rectTransform.sizeDelta = new Vector2(side, side);
            }
        }

        /// <summary>
        /// Needs the hierarchy active, so a hidden layer takes no input.
        /// </summary>
        public bool Contains(Vector2 screen) =>
            _root && _image && _root.gameObject.activeInHierarchy
                  && RectTransformUtility.RectangleContainsScreenPoint(_image.rectTransform, screen, null);

        /// <summary>
        /// Dividing the local point's offset from the rect's lower-left corner by its size gives 0
        /// to 1 across the image, which is then mapped into the viewport: the image centre with
        /// viewport (0.2, 0.3, 0.5, 0.5) gives (0.45, 0.55).
        /// </summary>
        public Vector2 MouseUV(Vector2 screen)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_image.rectTransform, screen, null,
                out var local);
            var rt = _image.rectTransform.rect;
            return new Vector2(
                Viewport.x + ((local.x - rt.x) / rt.width) * Viewport.width,
                Viewport.y + ((local.y - rt.y) / rt.height) * Viewport.height);
        }

        public void Dispose()
        {
            // Hiding first restores the chrome alpha before the layer is destroyed.
            Show(false, Viewport);
            if (_root)
            {
                UnityEngine.Object.Destroy(_root.gameObject);
            }
        }

        private void RememberChrome(IEnumerable<GameObject> chrome)
        {
            foreach (var item in chrome)
            {
                if (item)
                {
                    // The CanvasGroup's alpha at this moment is what Show restores when the layer
                    // hides.
                    var group = item.GetComponent<CanvasGroup>()
                        ?? item.AddComponent<CanvasGroup>();
                    _hidden.Add((group, group.alpha));
                }
            }
        }
    }
}
