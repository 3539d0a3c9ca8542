/*
 * Draws stair landing chevrons through a caller-supplied round brush, first a wider outline stroke
 * and then a fill stroke over it.
 */
using System;
using UnityEngine;

namespace DungeonGuide
{
    // Open chevrons without a base. Up points up, down points down;
    // a paired down arrow sits to the right of the up arrow.
    internal sealed class StairMarkerRenderer
    {
        const int HalfWidth = 5, PairOffset = 8, MergeDistance = 24;
        readonly Action<int, int, int, Color32> _brush;
        public StairMarkerRenderer(Action<int, int, int, Color32> brush) { _brush = brush; }

        public void DrawLandings(Vector2? up, Vector2? down)
        {
            // Landings closer than 24 pixels merge into one paired marker drawn at the up
            // landing's position.
            if (up.HasValue && down.HasValue && (up.Value - down.Value).sqrMagnitude < MergeDistance * MergeDistance)
            { Draw((int)up.Value.x, (int)up.Value.y, true, true); return; }
            if (up.HasValue) Draw((int)up.Value.x, (int)up.Value.y, true, false);
            if (down.HasValue) Draw((int)down.Value.x, (int)down.Value.y, false, true);
        }

        // up/down describe available floor transitions independently of coincident landings.
        public void Draw(int x, int y, bool up, bool down)
        {
            // A pair places the up chevron 8 pixels left and the down chevron 8 pixels right of x.
            if (up) Arrow(x - (down ? PairOffset : 0), y, 1);
            if (down) Arrow(x + (up ? PairOffset : 0), y, -1);
        }

        void Arrow(int x, int y, int direction)
        {
            Stroke(x, y, direction, 2, MapPalette.FloorTransitionOutline);
            Stroke(x, y, direction, 1, MapPalette.FloorTransition);
        }

        void Stroke(int x, int y, int direction, int radius, Color32 color) { Head(x, y, direction, radius, color); Stem(x, y, direction, radius, color); }

        void Head(int x, int y, int direction, int radius, Color32 color)
        {
            // For i from -5 to 5 the y offset is direction times (5 - |i|), so the apex sits 5
            // pixels from y along the direction and the ends lie on y.
            for (int i = -HalfWidth; i <= HalfWidth; i++) _brush(x + i, y + direction * (HalfWidth - Math.Abs(i)), radius, color);
        }

        /// <summary>
        /// The stem runs from y - 4 to y + 4 along x, through the middle of the head.
        /// </summary>
        void Stem(int x, int y, int direction, int radius, Color32 color) { for (int i = -HalfWidth + 1; i < HalfWidth; i++) _brush(x, y + direction * i, radius, color); }
    }
}
