/*
 * Stacks three wrapping text groups downward under a root anchored top-left, and sizes the root to
 * their total height. Layout is cached on width, so repeated calls at the same width return the
 * stored height without measuring text.
 */
using TMPro;
using UnityEngine;

namespace DungeonGuide
{
    // Compact labeled shortcut groups for the dungeon map.
    internal sealed class MapShortcutHintsView
    {
        private const float GroupGap = 10f;

        private readonly TMP_Text[] _groups;
        private float _width = -1f;
        private float _height;

        public RectTransform Root { get; }

        public MapShortcutHintsView(Transform parent, GameUiStyle style, GuideText text)
        {
            Root = NativeUi.Rect("ShortcutHints", parent);
            Root.anchorMin = Root.anchorMax = new Vector2(0f, 1f);
            Root.pivot = new Vector2(0f, 1f);
            _groups = new[]
            {
                CreateGroup("ChestShortcuts", style, text.ChestControls),
                CreateGroup("LocationShortcuts", style, text.WaypointControls),
                CreateGroup("MapShortcuts", style, text.WaypointMapControls)
            };
        }

        public float Layout(float width)
        {
            width = Mathf.Max(1f, width);
            // Same width as the last call: reuse the height without remeasuring.
            if (_width == width) return _height;
            _width = width;
            _height = ArrangeGroups(width);
            Root.sizeDelta = new Vector2(width, _height);
            return _height;
        }

        private TMP_Text CreateGroup(string name, GameUiStyle style, string text)
        {
            TMP_Text label = NativeUi.Label(Root, style, text, Vector2.zero, Vector2.zero, 14);
            label.name = name;
            label.enableAutoSizing = false;
            label.richText = false;
            label.alignment = TextAlignmentOptions.TopLeft;
            label.textWrappingMode = TextWrappingModes.Normal;
            label.overflowMode = TextOverflowModes.Overflow;
            label.lineSpacing = 4f;
            return label;
        }

        private float ArrangeGroups(float width)
        {
            float y = 0f;
            foreach (TMP_Text group in _groups)
            {
                // Preferred text height at this width plus 6, never under 22.
                float height = Mathf.Max(22f, group.GetPreferredValues(group.text, width, 0f).y + 6f);
                group.rectTransform.anchoredPosition = new Vector2(0f, -y);
                group.rectTransform.sizeDelta = new Vector2(width, height);
                y += height + GroupGap;
            }
            // Drops the gap added after the last group. Example: heights 22, 40 and 22 give y =
            // 114, and the result is 104.
            return y - GroupGap;
        }
    }
}
