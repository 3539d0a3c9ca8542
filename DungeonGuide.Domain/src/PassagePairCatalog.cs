/*
 * Precomputes, for each grid column, which node pairs to neighbouring columns are geometrically
 * plausible passages. Walks checks adjacent columns with a slope test. Gaps checks columns two
 * cells away along both axes and also admits pairs that JumpCandidateGeometry accepts. Build can
 * be cancelled between columns and between pairs.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
    internal sealed class PassagePairCatalog {
        /// <summary>
        /// Only four of the eight neighbour offsets are listed, so each adjacent column pair is
        /// visited once and its walk pairs point only from the column the offset starts at. The gap
        /// offsets cover all four directions, so gap pairs appear both ways.
        /// </summary>
        static readonly (int X, int Z)[] s_walk = { (1, 0), (0, 1), (1, 1), (1, -1) };
        static readonly (int X, int Z)[] s_gap = { (2, 0), (0, 2), (-2, 0), (0, -2) };
        public Dictionary<(int, int), List<(int From, int To)>> Walks { get; } = new Dictionary<(int, int), List<(int, int)>>();
        public Dictionary<(int, int), List<(int From, int To)>> Gaps { get; } = new Dictionary<(int, int), List<(int, int)>>();

        public static PassagePairCatalog Build(NavGraph graph, IReadOnlyDictionary<(int, int), List<int>> columns,
            System.Threading.CancellationToken cancellation = default) {
            var catalog = new PassagePairCatalog();
            foreach (var column in columns.Keys) {
                cancellation.ThrowIfCancellationRequested();
                catalog.Walks[column] = Select(graph, columns, column, s_walk, false, cancellation);
                catalog.Gaps[column] = Select(graph, columns, column, s_gap, true, cancellation);
            }
            return catalog;
        }

        static List<(int From, int To)> Select(NavGraph graph, IReadOnlyDictionary<(int, int), List<int>> columns, (int X, int Z) column,
            IReadOnlyList<(int, int)> offsets, bool includeJumps, System.Threading.CancellationToken cancellation) {
            var selected = new List<(int From, int To)>();
            foreach (var pair in NeighborColumnPairs.Enumerate(columns, column, offsets)) {
                cancellation.ThrowIfCancellationRequested();
                var source = graph.Nodes[pair.From].Position;
                var destination = graph.Nodes[pair.To].Position;
                float dx = destination.x - source.x, dz = destination.z - source.z;
                float horizontal = (float)Math.Sqrt(dx * dx + dz * dz);
                float height = destination.y - source.y;
                // A pair is kept when the height change is at most 0.85 times the horizontal
                // distance plus 0.18; a horizontal distance of 1.0 allows up to 1.03. For gaps,
                // pairs within jump range also pass, since && binds tighter than ||.
                if (Math.Abs(height) <= horizontal * 0.85f + 0.18f || includeJumps && JumpCandidateGeometry.WithinRange(horizontal, height))
                    selected.Add(pair);
            }
            return selected;
        }
    }
}
