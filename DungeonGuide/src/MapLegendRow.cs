using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonGuide
{
    // One legend line: a colour swatch and its wrapped description.
    internal sealed class MapLegendRow
    {
        private const float Swatch = 18f;
        private const float TextInset = Swatch + 12f;

        private readonly RectTransform _swatch;
        private readonly TMP_Text _label;

        public MapLegendRow(Transform parent, GameUiStyle style, Color32 color, string description)
        {
            _swatch = NativeUi.Rect("LegendSwatch", parent);
            _swatch.pivot = _swatch.anchorMin = _swatch.anchorMax = new Vector2(0f, 1f);
            _swatch.sizeDelta = new Vector2(Swatch, Swatch);
            Image image = _swatch.gameObject.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            _label = NativeUi.Label(parent, style, description, Vector2.zero, Vector2.zero, 16);
            _label.enableAutoSizing = false;
            _label.alignment = TextAlignmentOptions.TopLeft;
            _label.textWrappingMode = TextWrappingModes.Normal;
            _label.overflowMode = TextOverflowModes.Overflow;
        }

        // Places the row at y below the parent's top and returns how far the next row starts:
        // the wrapped text height, at least 24 px.
        public float Layout(float width, float y)
        {
            float textWidth = Mathf.Max(1f, width - TextInset);
            float height = Mathf.Max(24f, _label.GetPreferredValues(_label.text, textWidth, 0f).y + 4f);
            // The swatch sits centred on the first line.
            _swatch.anchoredPosition = new Vector2(0f, -y - 3f);
            _label.rectTransform.anchoredPosition = new Vector2(TextInset, -y - 2f);
            _label.rectTransform.sizeDelta = new Vector2(textWidth, height - 4f);
            return height;
        }
    }

    // The legend's rows in order: the floor, then the markers as the map draws them.
    internal static class MapLegendCatalog
    {
        public static IEnumerable<(Color32, string)> Entries(GuideText text)
        {
            yield return (MapPalette.ExploredFloor, text.LegendExplored);
            yield return (MapPalette.VisitedRoom, text.LegendVisited);
            yield return (MapPalette.Cloud(0, 0), text.LegendFog);
            yield return (MapPalette.FloorOutline, text.LegendWalls);
            yield return (MapPalette.Player, text.LegendPlayer);
            yield return (MapPalette.Route, text.LegendRoute);
            yield return (MapPalette.GrappleRoute, text.LegendGrapple);
            yield return (MapPalette.FloorTransition, text.LegendStairs);
            yield return (MapPalette.Entrance, text.LegendEntrance);
            yield return (MapPalette.KnownChest, text.LegendChest);
            yield return (MapPalette.CollectionChest, text.LegendCollection);
            yield return (MapPalette.Waypoint, text.LegendWaypoint);
            yield return (MapPalette.UnverifiedPassage, text.LegendUnverified);
        }
    }
}
