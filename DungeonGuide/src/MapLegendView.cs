using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonGuide
{
    // Modal dialog that fills its parent and overlays it.
    internal sealed class MapLegendView : IDisposable
    {
        private const float Margin = 16f;
        private const float HeaderHeight = 56f;
        private const float FooterHeight = 44f;
        // Width reserved at the right of the row viewport for the scrollbar.
        private const float ScrollbarSpace = 20f;

        private readonly Transform _parent;
        private readonly GameUiStyle _style;
        private readonly GuideText _text;

        private RectTransform _root;
        private RectTransform _dialog;
        private ScrollRect _scroll;
        private List<MapLegendRow> _rows;
        private bool _available;
        private bool _disposed;
        private Vector2 _availableSize = new Vector2(-1f, -1f);
        private float _rowWidth = -1f;
        private float _contentHeight;

        public bool IsOpen => _root && _root.gameObject.activeSelf;

        public MapLegendView(Transform parent, GameUiStyle style, GuideText text)
        {
            _parent = parent;
            _style = style;
            _text = text;
        }

        /// <summary>
        /// Built lazily on first open. _dialog must exist before the header, scroll area and
        /// footer, which all parent to it. The backdrop comes first so it is an earlier sibling,
        /// drawn under the panel.
        /// </summary>
        private void EnsureCreated()
        {
            if (_root) return;

            _root = FullRect("DungeonMapLegend", _parent);
            CreateBackdrop();

            _dialog = CreateDialog(_style);
            CreateHeader(_style, _text);
            _scroll = CreateScroll();
            _rows = CreateRows(_scroll.content, _style, _text);
            CreateFooter(_style, _text);

            // Force a layout on first open and on every later resize.
            _availableSize = new Vector2(-1f, -1f);
            _rowWidth = -1f;

            // Stays hidden until Toggle opens it.
            _root.gameObject.SetActive(false);
        }

        public void SetAvailable(bool available)
        {
            // After Dispose the view never becomes available again.
            _available = available && !_disposed;
            if (!_available)
                Close();
            // Closing above makes IsOpen false, so layout refreshes only while available. The size
            // cache keeps repeated calls cheap.
            if (IsOpen)
                RefreshLayout();
        }

        public void Toggle()
        {
            // Works as a close key when the legend cannot be shown.
            if (!_available || IsOpen)
            {
                Close();
                return;
            }

            EnsureCreated();
            // As the last sibling it draws above the parent's other children.
            _root.SetAsLastSibling();
            _root.gameObject.SetActive(true);
            // Layout runs first so the content height is set before the scroll position is clamped
            // to it.
            RefreshLayout();
            // Start reading from the top of the list.
            _scroll.StopMovement();
            _scroll.content.anchoredPosition = Vector2.zero;
            _scroll.verticalNormalizedPosition = 1f;
        }

        public void Close()
        {
            // _scroll is null before the first open and after Dispose.
            _scroll?.StopMovement();
            if (_root)
                _root.gameObject.SetActive(false);
        }

        public void Dispose()
        {
            _available = false;
            _disposed = true;
            if (_root) UnityEngine.Object.Destroy(_root.gameObject);
            // Destroy takes effect at the end of the frame. Nulling the fields makes IsOpen false
            // at once.
            _root = null;
            _dialog = null;
            _scroll = null;
            _rows = null;
        }

        // Re-runs after a game-window resize or fullscreen toggle so the panel stays
        // centered and no swatch/label is laid out off-panel.
        // Cached against the parent's size so it's cheap to call every frame.
        private void RefreshLayout()
        {
            // Requires EnsureCreated to have run and the root's parent to be a RectTransform.
            Vector2 size = ((RectTransform)_root.parent).rect.size;
            if (_availableSize == size) return;
            _availableSize = size;

            // Match the parent's rect so a wider/fullscreen game window keeps the dialog
            // centered and horizontal padding intact.
            float width = Mathf.Max(1f, Mathf.Min(560f, size.x - 2f * Margin));

            // Lay out the rows at the panel width before sizing the panel, so the
            // resulting row height contributes to the panel height.
            LayoutRows(Mathf.Max(1f, width - 2f * Margin - ScrollbarSpace));

            // Content + header + footer clamped to the available height. The scroll area
            // fills whatever remains between header and footer.
            float height = Mathf.Max(1f, Mathf.Min(_contentHeight + HeaderHeight + FooterHeight,
                size.y - 2f * Margin));
            // Centre anchors make sizeDelta the panel's full size. Example: a 1920 x 1080 parent
            // gives width min(560, 1888) = 560, rows 508 wide, and height min(content + 100,
            // 1048), so only a short window forces scrolling.
            _dialog.sizeDelta = new Vector2(width, height);

            // Content height = rows + padding. Makes vertical scroll possible.
            _scroll.content.sizeDelta = new Vector2(0f, _contentHeight);
        }

        private void LayoutRows(float width)
        {
            // Rows are laid out again only when their width changes. A height-only resize keeps
            // the previous _contentHeight.
            if (Mathf.Approximately(_rowWidth, width)) return;
            _rowWidth = width;

            const float gap = 4f;
            // A 4 px gap sits above the first row and below the last, and each row returns how far
            // to advance. Example: two rows advancing 24 each give 4 + 48 + 4 = 56. An empty
            // catalog gives 8.
            float y = gap;
            foreach (MapLegendRow row in _rows)
                y += row.Layout(width, y);
            _contentHeight = y + gap;
        }

        private static List<MapLegendRow> CreateRows(Transform parent, GameUiStyle style, GuideText text)
        {
            var rows = new List<MapLegendRow>();
            // Rows follow catalog order.
            foreach ((Color32 color, string description) in MapLegendCatalog.Entries(text))
                rows.Add(new MapLegendRow(parent, style, color, description));
            return rows;
        }

        private void CreateBackdrop()
        {
            RectTransform backdrop = FullRect("LegendBackdrop", _root);
            Image image = backdrop.gameObject.AddComponent<Image>();
            image.color = new Color(0f, 0f, 0f, 0.55f);
            // Clicking the dim area closes the legend. No transition keeps it from tinting, and no
            // navigation keeps it out of keyboard and gamepad selection.
            Button button = backdrop.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.None;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.onClick.AddListener(Close);
        }

        private RectTransform CreateDialog(GameUiStyle style)
        {
            RectTransform dialog = NativeUi.Rect("LegendPanel", _root);
            dialog.pivot = dialog.anchorMin = dialog.anchorMax = new Vector2(0.5f, 0.5f);
            dialog.anchoredPosition = Vector2.zero;
            NativeUi.Panel(dialog, style, true);
            return dialog;
        }

        private void CreateHeader(GameUiStyle style, GuideText text)
        {
            TMP_Text title = NativeUi.Label(_dialog, style, text.Legend,
                new Vector2(Margin, -12f), Vector2.zero, 21);
            title.alignment = TextAlignmentOptions.Left;
            title.rectTransform.anchorMax = Vector2.one;
            // Shrinks by 144 px (Margin + the 104 px close button + a 24 px gap) so the title
            // stops short of the button.
            title.rectTransform.sizeDelta = new Vector2(-(Margin + 104f + 24f), 32f);
            // The button's RectTransform is the parent of the returned object, so that is what
            // gets placed.
            RectTransform closeButton = (RectTransform)NativeUi.Button(_dialog, style, text.LegendClose, Close)
                .transform.parent;
            closeButton.pivot = closeButton.anchorMin = closeButton.anchorMax = new Vector2(1f, 1f);
            closeButton.anchoredPosition = new Vector2(-Margin, -12f);
            closeButton.sizeDelta = new Vector2(104f, 32f);
        }

        // Custom scroll area: viewport + rows content + scrollbar. The viewport is inset
        // on the right to reserve room for the scrollbar so rows never run under it.
        private ScrollRect CreateScroll()
        {
            RectTransform holder = FullRect("LegendScroll", _dialog);
            // Insets the scroll area by Margin at the sides, by the footer below and by the header
            // above.
            holder.offsetMin = new Vector2(Margin, FooterHeight);
            holder.offsetMax = new Vector2(-Margin, -HeaderHeight);

            RectTransform viewport = FullRect("Viewport", holder);
            viewport.offsetMax = new Vector2(-ScrollbarSpace, 0f);
            // RectMask2D clips rows to the viewport. The clear Image gives a raycast target, so
            // the wheel and dragging also work over gaps between rows.
            viewport.gameObject.AddComponent<RectMask2D>();
            var viewportImage = viewport.gameObject.AddComponent<Image>();
            viewportImage.color = Color.clear;

            RectTransform content = NativeUi.Rect("LegendRows", viewport);
            // Top anchors and pivot make the content grow downward, so anchoredPosition zero means
            // scrolled to the top.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 1f);
            content.sizeDelta = Vector2.zero;

            ScrollRect scrollRect = holder.gameObject.AddComponent<ScrollRect>();
            scrollRect.viewport = viewport;
            scrollRect.content = content;
            scrollRect.horizontal = false;
            // Clamped stops overshoot past the first and last rows.
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 28f;
            scrollRect.verticalScrollbar = CreateScrollbar(holder);
            // Hidden while all rows fit.
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            return scrollRect;
        }

        // Reads better than a faint white track: dark translucent strip with a clearly
        // visible handle that reflects the scroll position.
        private static Scrollbar CreateScrollbar(RectTransform parent)
        {
            RectTransform bar = NativeUi.Rect("Scrollbar", parent);
            // Pinned to the right edge at full height. Its 10 px fit inside the 20 px
            // ScrollbarSpace the viewport leaves free.
            bar.anchorMin = new Vector2(1f, 0f);
            bar.anchorMax = Vector2.one;
            bar.pivot = new Vector2(1f, 0.5f);
            bar.sizeDelta = new Vector2(10f, 0f);
            var background = bar.gameObject.AddComponent<Image>();
            background.color = new Color(0f, 0f, 0f, 0.45f);

            RectTransform handle = FullRect("Handle", bar);
            var handleImage = handle.gameObject.AddComponent<Image>();
            handleImage.color = new Color(0.68f, 0.53f, 0.30f, 0.9f);

            Scrollbar scrollbar = bar.gameObject.AddComponent<Scrollbar>();
            scrollbar.handleRect = handle;
            scrollbar.targetGraphic = handleImage;
            // Bottom-to-top matches verticalNormalizedPosition, where 1 is the top.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            scrollbar.navigation = new Navigation { mode = Navigation.Mode.None };
            return scrollbar;
        }

        private void CreateFooter(GameUiStyle style, GuideText text)
        {
            // Discoverable affordance for the mouse-wheel-driven scroll area.
            TMP_Text hint = NativeUi.Label(_dialog, style, text.LegendScrollHint,
                new Vector2(Margin, 8f), Vector2.zero, 14);
            // Pinned to the dialog bottom. The 8 px offset plus 28 px height stays within the 44
            // px footer.
            hint.rectTransform.anchorMin = new Vector2(0f, 0f);
            hint.rectTransform.anchorMax = new Vector2(1f, 0f);
            hint.rectTransform.pivot = Vector2.zero;
            hint.rectTransform.sizeDelta = new Vector2(-2f * Margin, 28f);
        }

        // Anchored stretch rect filling the whole parent, no padding.
        private static RectTransform FullRect(string name, Transform parent)
        {
            RectTransform rect = NativeUi.Rect(name, parent);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            return rect;
        }
    }
}
