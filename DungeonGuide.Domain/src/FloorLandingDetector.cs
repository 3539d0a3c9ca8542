/*
 * Picks landing nodes from a surface given as node indices. It snaps each node to a grid cell of
 * the given spacing, then keeps the nodes whose cell has at least 16 occupied cells within a small
 * disc around it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DungeonGuide
{
    public sealed class FloorLandingDetector
    {
        public List<int> Find(NavGraph graph, IReadOnlyList<int> surface, float spacing, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var cells = IndexSurface(graph, surface, spacing, cancellationToken);
            return SelectLandings(graph, surface, cells, spacing, cancellationToken);
        }

        private static HashSet<(int x, int z)> IndexSurface(
            NavGraph graph, IReadOnlyList<int> surface, float spacing, CancellationToken cancellationToken)
        {
            // A set is used so that nodes sharing a cell count once.
            var cells = new HashSet<(int x, int z)>();
            foreach (var index in surface)
            {
                cancellationToken.ThrowIfCancellationRequested();
                cells.Add(CellAt(graph.Nodes[index].Position, spacing));
            }
            return cells;
        }

        private static List<int> SelectLandings(
            NavGraph graph, IReadOnlyList<int> surface, HashSet<(int x, int z)> cells, float spacing, CancellationToken cancellationToken)
        {
            var result = new List<int>();
            foreach (var index in surface)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var cell = CellAt(graph.Nodes[index].Position, spacing);
                if (HasBroadSupport(cells, cell, cancellationToken)) result.Add(index);
            }
            return result;
        }

        /// <summary>
        /// Rounds to the nearest cell and ignores height: with spacing 0.5, x 1.3 becomes 2.6,
        /// which rounds to cell 3.
        /// </summary>
        private static (int x, int z) CellAt(Point position, float spacing)
            => ((int)Math.Round(position.x / spacing), (int)Math.Round(position.z / spacing));

        /// <summary>
        /// Offsets with dx² + dz² ≤ 5 form 21 cells, the 5×5 block without its corners, including
        /// the centre. At least 16 of them must be occupied, and the loop returns as soon as the
        /// 16th is found.
        /// </summary>
        private static bool HasBroadSupport(HashSet<(int x, int z)> cells, (int x, int z) center, CancellationToken cancellationToken)
        {
            var support = 0;
            for (var dz = -2; dz <= 2; dz++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                for (var dx = -2; dx <= 2; dx++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (dx * dx + dz * dz > 5 || !cells.Contains((center.x + dx, center.z + dz))) continue;
                    support++;
                    if (support >= 16) return true;
                }
            }
            return false;
        }
    }
}
