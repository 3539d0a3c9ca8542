/*
 * Builds the large map's top toolbar as a stretched panel of labelled buttons, plus a
 * shortcut-hints block and a legend dialog. Each button forwards a GuideCommand to the callback
 * given at construction. Refresh takes the current session and view state: it sets visibility,
 * rewrites the state-dependent captions from GuideText and then calls Layout. Layout places the
 * buttons in wrapping rows and sets the panel's height from what it stacked. Layout remembers its
 * last inputs, so repeated refreshes with the same width, fold state and mode do no layout work.
 * Dispose destroys the legend and the toolbar's objects.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DungeonGuide
{
    // Toolbar across the top of the large map: the shown floor's title and the command buttons;
    // More unfolds the navigation buttons and the shortcut hints. The legend dialog covers the map.
    internal sealed class MapControlsView : IDisposable
    {
        /// <summary>
        /// Sizes are in the canvas's units. Layout stacks margin, title, button rows and hints
        /// downward from the top edge using them.
        /// </summary>
        private const float Margin = 10f;
        private const float Gap = 6f;
        private const float TitleHeight = 28f;
        private const float ButtonWidth = 124f;
        private const float ButtonHeight = 30f;

        private readonly FloorNumbering _numbering;
        private readonly GuideText _text;
        /// <summary>
        /// Holds the expanded flag that the More button toggles, and is told on every Refresh
        /// whether the map is open.
        /// </summary>
        private readonly MapToolbarState _toolbar = new MapToolbarState();
        private readonly MapShortcutHintsView _hints;
        private readonly MapLegendView _legend;
        private readonly TMP_Text _title;
        private readonly TMP_Text _world;
        private readonly TMP_Text _reveal;
        private readonly TMP_Text _overview;
        private readonly TMP_Text _more;
        // Buttons in toolbar order; the secondary ones show only while the toolbar is expanded.
        private readonly List<(RectTransform Button, bool Secondary)> _buttons =
            new List<(RectTransform, bool)>();
        /// <summary>
        /// The width starts at -1, which Layout never produces because it clamps widths to at least
        /// 1, so the first Layout always runs.
        /// </summary>
        private (float Width, bool Expanded, bool Dungeon) _layout = (-1f, false, false);

        public RectTransform Root { get; }
        public bool LegendOpen => _legend.IsOpen;

        public MapControlsView(Transform largeRoot, FloorNumbering numbering, Action<GuideCommand> command,
            GuideText text, GameUiStyle style)
        {
            _numbering = numbering;
            _text = text;
            Root = NativeUi.Rect("DungeonGuideControls", largeRoot);
            // Stretched across the top edge; Layout sets the height.
            Root.anchorMin = new Vector2(0f, 1f);
            Root.anchorMax = Vector2.one;
            Root.pivot = new Vector2(0.5f, 1f);
            Root.sizeDelta = Vector2.zero;
            NativeUi.Panel(Root, style, true);
            _title = NativeUi.Label(Root, style, "", Vector2.zero, Vector2.zero, 19);
            _title.alignment = TextAlignmentOptions.Left;

            // Only the world, reveal, overview and more labels are kept, because Refresh rewrites
            // their captions from state; the other buttons keep fixed text.
            _world = Add(style, text.WorldMap, () => command(GuideCommand.ToggleWorld), false);
            Add(style, text.FloorDown, () => command(GuideCommand.FloorDown), false);
            Add(style, text.FloorUp, () => command(GuideCommand.FloorUp), false);
            Add(style, text.FollowFloor, () => command(GuideCommand.Follow), false);
            // The caption stays empty until the first Refresh with the map open fills in the
            // reveal state.
            _reveal = Add(style, "", () => command(GuideCommand.ToggleReveal), false);
            _overview = Add(style, text.Overview, () => command(GuideCommand.ToggleOverview), false);
            // The legend button toggles the dialog directly and sends no command. The lambda reads
            // _legend when clicked, so assigning _legend only at the end of the constructor is
            // fine.
            Add(style, text.Legend, () => _legend.Toggle(), false);
            _more = Add(style, text.More, _toolbar.Toggle, false);
            Add(style, text.NavigateUp, () => command(GuideCommand.NavigateUp), true);
            Add(style, text.NavigateDown, () => command(GuideCommand.NavigateDown), true);
            Add(style, text.Explore, () => command(GuideCommand.Explore), true);
            Add(style, text.Entrance, () => command(GuideCommand.Entrance), true);
            Add(style, text.Stop, () => command(GuideCommand.Stop), true);
            Add(style, text.Chests, () => command(GuideCommand.NextChest), true);
            // The hints live inside the toolbar panel, but the legend is parented to the large map
            // root so that it can cover the map rather than the toolbar.
            _hints = new MapShortcutHintsView(Root, style, text);
            _legend = new MapLegendView(largeRoot, style, text);
        }

        public void Refresh(DungeonSession session, MapViewState state, int displayedFloor, bool mapOpen)
        {
            // The map-open state is passed on before the early return, so the toolbar state is
            // kept current even while the map is closed.
            _toolbar.SetMapOpen(mapOpen);
            Root.gameObject.SetActive(session != null);
            // The legend is offered only with a session, the large map open and the dungeon view
            // shown.
            _legend.SetAvailable(session != null && mapOpen && state.Dungeon);
            // The toolbar lives on the large map: while that is closed its texts and layout wait.
            if (session == null || !mapOpen)
            {
                return;
            }

            // As on the overlay, the floor is named only once the rendered floor is the selected one.
            _title.text = session.Scan != null && displayedFloor >= 0 && displayedFloor == state.SelectedFloor
                ? _numbering.Label(session.Floors, displayedFloor, session.Area.Entrance?.y) +
                    (session.HasPartialGeometry ? _text.PreviewSuffix : "")
                : _text.PreparingMap;
            // The world button names the view it switches to: WorldMap while the dungeon is shown,
            // DungeonMap otherwise. The overview button works the same way.
            _world.text = state.Dungeon ? _text.WorldMap : _text.DungeonMap;
            _reveal.text = _text.FullDungeon + _text.Separator + (state.RevealAll ? _text.Yes : _text.No);
            _overview.text = state.Overview ? _text.FloorDetail : _text.Overview;
            _more.text = _toolbar.Expanded ? _text.Less : _text.More;
            Layout(state.Dungeon);
        }

        public void Dispose()
        {
            _legend.Dispose();
            if (Root)
            {
                UnityEngine.Object.Destroy(Root.gameObject);
            }
        }

        private TMP_Text Add(GameUiStyle style, string text, Action click, bool secondary)
        {
            TMP_Text label = NativeUi.Button(Root, style, text, click);
            // NativeUi.Button returns the label, and the cast takes the label's direct parent as
            // the button's rect; that rect is what gets sized here and positioned by Layout.
            RectTransform button = (RectTransform)label.transform.parent;
            button.sizeDelta = new Vector2(ButtonWidth, ButtonHeight);
            _buttons.Add((button, secondary));
            return label;
        }

        // The buttons flow in rows under the title, wrapping at the toolbar's width; on the world
        // map only the world button shows. Laid out again only when width, fold or mode change.
        private void Layout(bool dungeon)
        {
            // The width is clamped to 1 so that an unsized rect still gives a usable cache key and
            // a positive title width.
            float width = Mathf.Max(1f, Root.rect.width);
            var layout = (width, _toolbar.Expanded, dungeon);
            // Tuple equality compares width, fold and mode together, so a change in any one of
            // them lays out again.
            if (_layout == layout)
            {
                return;
            }
            _layout = layout;

            _title.gameObject.SetActive(dungeon);
            _title.rectTransform.anchoredPosition = new Vector2(Margin, -Margin);
            _title.rectTransform.sizeDelta = new Vector2(Mathf.Max(1f, width - 2f * Margin), TitleHeight);
            // y is a positive distance from the top edge and positions use -y because the pivot
            // sits on that edge. With the title shown, the first row starts at 10 + 28 + 6 = 44;
            // without it, at 10.
            float y = Margin + (dungeon ? TitleHeight + Gap : 0f);
            float x = Margin;
            foreach ((RectTransform button, bool secondary) in _buttons)
            {
                // The world button is recognised by its label's parent. Because && binds tighter
                // than ||, it shows in both modes, the primary buttons show only in dungeon mode,
                // and the secondary ones also need the toolbar expanded.
                bool visible = button == _world.transform.parent || dungeon && (!secondary || _toolbar.Expanded);
                button.gameObject.SetActive(visible);
                if (!visible)
                {
                    continue;
                }
                // A row wraps when the next button would cross the right margin, but never before
                // a row's first button, so a very narrow panel still gets one button per row. At
                // width 400, buttons sit at x = 10 and 140; the third would end at 270 + 124 = 394
                // > 390, so it wraps.
                if (x > Margin && x + ButtonWidth > width - Margin)
                {
                    x = Margin;
                    y += ButtonHeight + Gap;
                }
                button.anchoredPosition = new Vector2(x, -y);
                x += ButtonWidth + Gap;
            }
            // Adds the last row's height. The world button is always visible, so at least one row
            // exists.
            y += ButtonHeight;

            bool hints = dungeon && _toolbar.Expanded;
            _hints.Root.gameObject.SetActive(hints);
            if (hints)
            {
                _hints.Root.anchoredPosition = new Vector2(Margin, -y - Gap);
                // _hints.Layout returns the hints' height, which extends the panel below the
                // buttons.
                y += Gap + _hints.Layout(width - 2f * Margin);
            }
            // Only the height is set; the width stays stretched by the anchors because sizeDelta.x
            // is 0.
            Root.sizeDelta = new Vector2(0f, y + Margin);
        }
    }
}
