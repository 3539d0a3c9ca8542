/*
 * Builds a scan preview box around the player, clipped to the given bounds: up to 16 units each
 * way horizontally and 4 vertically. It returns null when the player is outside the bounds (faces
 * count as inside), so a returned box always contains the player.
 */
using System;

namespace DungeonGuide {
    public sealed class ScanPreviewRegion {
        public Point Minimum { get; }
        public Point Maximum { get; }
        ScanPreviewRegion(Point minimum, Point maximum) { Minimum = minimum; Maximum = maximum; }

        /// <summary>
        /// Example: bounds x 0..100 with the player at x 5 give x 0..21.
        /// </summary>
        public static ScanPreviewRegion Create(Point minimum, Point maximum, Point player) {
            if (!Contains(minimum, maximum, player)) return null;
            return new ScanPreviewRegion(
                new Point(Math.Max(minimum.x, player.x - 16f), Math.Max(minimum.y, player.y - 4f), Math.Max(minimum.z, player.z - 16f)),
                new Point(Math.Min(maximum.x, player.x + 16f), Math.Min(maximum.y, player.y + 4f), Math.Min(maximum.z, player.z + 16f)));
        }

        static bool Contains(Point minimum, Point maximum, Point p) =>
            p.x >= minimum.x && p.x <= maximum.x && p.y >= minimum.y && p.y <= maximum.y && p.z >= minimum.z && p.z <= maximum.z;
    }
}
