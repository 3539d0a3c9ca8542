/*
 * Tests points against an oriented box. A world point is shifted by the origin and projected onto
 * the three axes, and each result is compared with the half extent on that axis.
 */
using System;

namespace DungeonGuide {
    internal sealed class RoomVolume {
        readonly Point _origin, _x, _y, _z, _half;
        public RoomVolume(Point origin, Point x, Point y, Point z, Point half) {
            _origin = origin; _x = x; _y = y; _z = z; _half = half;
        }
        public Point Local(Point world) {
            var offset = new Point(world.x - _origin.x, world.y - _origin.y, world.z - _origin.z);
            // The dot products are true local coordinates only when the axes are unit length and
            // perpendicular; otherwise the results scale with the axes.
            return new Point(Dot(offset, _x), Dot(offset, _y), Dot(offset, _z));
        }
        public bool Contains(Point world) {
            var p = Local(world);
            return Math.Abs(p.x) <= _half.x && Math.Abs(p.y) <= _half.y && Math.Abs(p.z) <= _half.z;
        }
        static float Dot(Point a, Point b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }
}
