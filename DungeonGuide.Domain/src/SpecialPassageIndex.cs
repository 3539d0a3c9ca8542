/*
 * Collects door and breakable edges from a graph as (source index, edge) pairs, together with the
 * distinct obstacle names of breakable edges. It runs as a cancellable iterator that yields once
 * per node and once per edge.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
    internal sealed class SpecialPassageIndex {
        NavGraph _graph;
        public List<(int From, NavEdge Edge)> Passages { get; } = new List<(int From, NavEdge Edge)>();
        public HashSet<string> BreakablePrefabs { get; } = new HashSet<string>(StringComparer.Ordinal);

        public IEnumerable<byte> Build(NavGraph graph, System.Threading.CancellationToken cancellation = default) {
            // Work is skipped when this exact graph instance was already indexed. _graph is set
            // only after full enumeration, so an abandoned or cancelled pass runs again, while
            // edges added to the same graph later are not picked up.
            if (ReferenceEquals(_graph, graph)) yield break;
            // Both collections are cleared at the start, so partial results are visible while a
            // pass is unfinished.
            Passages.Clear(); BreakablePrefabs.Clear();
            for (int source = 0; source < graph.Nodes.Count; source++) {
                cancellation.ThrowIfCancellationRequested();
                yield return 0;
                foreach (var edge in graph.Nodes[source].Edges) {
                    if (edge.Kind == PassageKind.Door || edge.Kind == PassageKind.Breakable) {
                        Passages.Add((source, edge));
                        if (edge.Kind == PassageKind.Breakable && edge.Obstacle != null)
                            BreakablePrefabs.Add(edge.Obstacle);
                    }
                    yield return 0;
                }
            }
            _graph = graph;
        }
    }
}
