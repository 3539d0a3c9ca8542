using System;

namespace DungeonGuide
{
    /// <summary>Decides whether a ground cell lacks a direct open edge in at least one
    /// of the four planar directions, which marks a local floor boundary.</summary>
    internal static class GrappleLaunchBoundary
    {
        /// <summary>
        /// Returns true unless all four unit-step neighbours are present. Bits 1, 2, 4 and 8 stand
        /// for -x, +x, -z and +z.
        /// </summary>
        public static bool Contains(NavGraph graph, int source, float spacing, RoutePolicy policy,
                                    Predicate<int> member)
        {
            Point origin = graph.Nodes[source].Position;
            int union = 0;
            foreach (NavEdge edge in graph.Nodes[source].Edges)
            {
                // Jumps and drops do not count as floor continuity. Neither do edges the policy
                // forbids or edges to non-members.
                if (!member(edge.To) || !policy.Allows(edge) ||
                    edge.Kind == PassageKind.Jump || edge.Kind == PassageKind.Drop)
                    continue;
                Point target = graph.Nodes[edge.To].Position;
                int column = (int)Math.Round((target.x - origin.x) / spacing);
                int row = (int)Math.Round((target.z - origin.z) / spacing);
                // A neighbour counts only if it sits exactly one cell away along x or z and rises
                // no more than one spacing. Example: with spacing 1, an offset of (1.1, 0.2, 0)
                // sets bit 2.
                if (Math.Abs(target.y - origin.y) <= spacing &&
                    Math.Abs(column) + Math.Abs(row) == 1)
                {
                    union |= column == -1 && row == 0 ? 1 :
                             column == 1 && row == 0 ? 2 : row == -1 ? 4 : 8;
                }
            }
            return union != 15;
        }
    }
}
