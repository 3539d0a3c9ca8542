/*
 * Picks a floor index for a room visit height. It returns -1 when there are no levels; otherwise
 * it uses FloorDetector's choice, except that a partial visit more than 1.2 away from that level
 * also gets -1.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
    internal static class RoomVisitLayerPolicy {
        public static int Resolve(IReadOnlyList<float> levels, float height, bool partial) {
            if (levels.Count == 0) return -1;
            int nearest = FloorDetector.Nearest(levels, height);
            return partial && Math.Abs(levels[nearest] - height) > 1.2f ? -1 : nearest;
        }
    }
}
