/*
 * Measures how far the next route instruction reaches. Starting at the node after start, it
 * extends along the route while each further leg resembles the first leg, summing the distance
 * from the player through the route nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGuide {
    internal static class RouteInstructionLookahead {
        public static (int Index, float Distance) Measure(NavGraph graph, IReadOnlyList<int> route, int start,
            Point player, Func<int, int, bool> special = null) {
            // An empty route gives (-1, 0). start must be a valid index; when start is the last
            // node, only the player's distance to that node is returned.
            if (route.Count == 0) return (-1, 0);
            int index = Math.Min(start + 1, route.Count - 1);
            float distance = Point.Distance(player, graph.Nodes[route[index]].Position);
            // Each leg is compared with the fixed first leg start→start+1, not with the previous
            // leg. A gradual curve therefore stops once it drifts past the angle limit from the
            // first leg.
            while (index + 1 < route.Count && Continues(graph, route, start, index, special)) {
                distance += Point.Distance(graph.Nodes[route[index]].Position, graph.Nodes[route[index + 1]].Position);
                index++;
            }
            return (index, distance);
        }

        static bool Continues(NavGraph graph, IReadOnlyList<int> route, int start, int end, Func<int, int, bool> special) {
            var before = graph.Nodes[route[start]];
            var current = graph.Nodes[route[end]];
            var first = before.Edges.FirstOrDefault(edge => edge.To == route[start + 1]);
            var second = current.Edges.FirstOrDefault(edge => edge.To == route[end + 1]);
            // Requires that both edges exist, are verified walks or stairs of the same kind, and
            // start on the same floor, that neither leg is flagged by special, and that both point
            // the same way.
            return Ordinary(first) && Ordinary(second) && first.Kind == second.Kind && current.Floor == before.Floor &&
                (special == null || !special(route[start], route[start + 1])) && (special == null || !special(route[end], route[end + 1])) &&
                Aligned(before.Position, graph.Nodes[route[start + 1]].Position, current.Position, graph.Nodes[route[end + 1]].Position);
        }

        static bool Ordinary(NavEdge edge) => edge != null && edge.Verified && (edge.Kind == PassageKind.Walk || edge.Kind == PassageKind.Stairs);

        static bool Aligned(Point a, Point b, Point c, Point d) {
            float ax = b.x - a.x, az = b.z - a.z, bx = d.x - c.x, bz = d.z - c.z;
            double denominator = Math.Sqrt((ax * ax + az * az) * (bx * bx + bz * bz));
            // Both legs must have horizontal length. They must lie within 0.4363 radians (25
            // degrees) of each other in the x/z plane and go the same vertical way, where height
            // changes under 0.1 count as level. For example, a flat leg followed by one rising 0.5
            // ends the lookahead.
            return denominator > 0.0001 &&
                (ax * bx + az * bz) / denominator >= Math.Cos(0.4363323129985824) &&
                VerticalDirection(b.y - a.y) == VerticalDirection(d.y - c.y);
        }

        static int VerticalDirection(float height) => Math.Abs(height) < 0.1f ? 0 : Math.Sign(height);
    }
}
