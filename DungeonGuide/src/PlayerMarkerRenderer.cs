/*
 * Draws the rotated, anti-aliased player arrow through a caller-supplied pixel setter. The glyph
 * is rasterized once into a list of offsets and colors and reused until the yaw moves by at least
 * AngleStep.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide
{
    internal static class PlayerMarkerStyle
    {
        internal const int Radius = 17;           // Bounding box: 35x35 logical pixels.
        internal const float Tip = 13f;           // Straight ahead.
        internal const float Tail = -6f;          // Rearmost point of the arrow.
        internal const float Notch = -2f;         // Rear point of the shallow inward triangle.
        internal const float HalfWidth = 6.5f;    // Half the arrow's width.
        internal const float OutlineScale = 1.2f; // Dark outline around the arrow.
        internal const float AngleStep = 1f;      // Degrees between distinct glyphs.
        internal static readonly Color32 Outline = new Color32(12, 17, 22, 255);
        internal static readonly Color32 TailTint = new Color32(215, 232, 242, 255);
    }

    internal sealed class PlayerMarkerRenderer
    {
        readonly System.Action<int, int, Color32> _setPixel;
        float _sin, _cos;
        readonly List<(int x, int y, Color32 color)> _glyph = new List<(int x, int y, Color32 color)>(512);
        /// <summary>
        /// NaN forces the first Draw to build the glyph.
        /// </summary>
        float _yaw = float.NaN;

        public PlayerMarkerRenderer(System.Action<int, int, Color32> setPixel)
            { _setPixel = setPixel; }

        public void Draw(int x, int y, float yawDegrees)
        {
            EnsureGlyph(yawDegrees);
            foreach (var pixel in _glyph) _setPixel(x + pixel.x, y + pixel.y, pixel.color);
        }

        void EnsureGlyph(float yaw)
        {
            // DeltaAngle handles wraparound: a change from 359 to 0.5 degrees counts as 1.5
            // degrees and rebuilds, while one from 90 to 90.6 reuses the cached glyph.
            if (!float.IsNaN(_yaw) && Mathf.Abs(Mathf.DeltaAngle(_yaw, yaw)) < PlayerMarkerStyle.AngleStep) return;
            _yaw = yaw; _sin = Mathf.Sin(yaw * Mathf.Deg2Rad); _cos = Mathf.Cos(yaw * Mathf.Deg2Rad);
            _glyph.Clear();
            for (int y = -PlayerMarkerStyle.Radius; y <= PlayerMarkerStyle.Radius; y++) RasterizeRow(y);
        }

        void RasterizeRow(int y)
        {
            for (int x = -PlayerMarkerStyle.Radius; x <= PlayerMarkerStyle.Radius; x++)
            {
                var pixel = Pixel(x, y);
                if (pixel.a != 0) _glyph.Add((x, y, pixel));
            }
        }

        Color32 Pixel(int x, int y)
        {
            // Rotates the pixel offset into arrow space, where forward runs along the arrow's
            // axis.
            float right = x * _cos - y * _sin;
            float forward = x * _sin + y * _cos;
            int outlineCoverage = Coverage(right, forward, PlayerMarkerStyle.OutlineScale);
            // Pixels outside even the enlarged outline shape are left out of the glyph.
            if (outlineCoverage == 0) return default;
            int fillCoverage = Coverage(right, forward, 1f);
            // Forward at -6 (Tail) gives TailTint and forward at 13 (Tip) gives the player color,
            // blended in between.
            var tint = Color32.Lerp(PlayerMarkerStyle.TailTint, MapPalette.Player, Mathf.InverseLerp(PlayerMarkerStyle.Tail, PlayerMarkerStyle.Tip, forward));
            // The fill-to-outline hit ratio blends outline into tint; for example, 2 fill hits of
            // 4 outline hits give the midpoint.
            var color = Color32.Lerp(PlayerMarkerStyle.Outline, tint, (float)fillCoverage / outlineCoverage);
            // Alpha follows outline coverage: 4 hits give 255 and 1 hit gives 63.
            color.a = (byte)(outlineCoverage * 255 / 4);
            return color;
        }

        // Four rotated quarter-pixel samples anti-alias the edges.
        int Coverage(float right, float forward, float scale)
        {
            int hits = 0;
            for (int sx = -1; sx <= 1; sx += 2) for (int sy = -1; sy <= 1; sy += 2)
            {
                float testRight = right + (sx * _cos - sy * _sin) * 0.25f;
                float testForward = forward + (sx * _sin + sy * _cos) * 0.25f;
                // Dividing by scale tests against a shape enlarged by that factor, which is how
                // the 1.2 outline surrounds the fill.
                hits += Contains(testRight / scale, testForward / scale) ? 1 : 0;
            }
            return hits;
        }

        static bool Contains(float right, float forward)
        {
            // At right 0 the shape spans forward -2 to 13; both bounds reach -6 at |right| = 6.5,
            // and beyond that the tip bound falls below the tail bound, so nothing is inside.
            float taper = Mathf.Abs(right) / PlayerMarkerStyle.HalfWidth;
            float outerTip = PlayerMarkerStyle.Tip - taper * (PlayerMarkerStyle.Tip - PlayerMarkerStyle.Tail);
            float outerTail = PlayerMarkerStyle.Notch - taper * (PlayerMarkerStyle.Notch - PlayerMarkerStyle.Tail);
            return forward >= outerTail && forward <= outerTip;
        }
    }
}
