/*
 * A plain serializable 3D position with a Euclidean distance and a string key that snaps the
 * coordinates to a grid.
 */
using System;

namespace DungeonGuide {
    [Serializable]
    public struct Point {
        public float x, y, z;
        public Point(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float Distance(Point a, Point b) {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
        }
        /// <summary>
        /// Quantizes x and z to steps of 0.05 and y to steps of 0.5, so nearby points share a key.
        /// Example: (1.02, 0.3, 2.0) gives "20_1_40".
        /// </summary>
        public static string Key(Point p) => $"{(int)Math.Round(p.x*20)}_{(int)Math.Round(p.y*2)}_{(int)Math.Round(p.z*20)}";
    }
}
