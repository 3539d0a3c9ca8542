/*
 * Records an observed move between two nodes as an unverified jump or drop candidate. It finds or
 * creates the directed edge, fills in the proof endpoints, and stores the edge under the pair of
 * node keys.
 */
using System.Linq;

namespace DungeonGuide {
    internal static class ObservedTraversalBinding {
        public static bool Bind(NavGraph graph, System.Collections.Generic.IDictionary<(string, string), NavEdge> candidates,
            TraversalProof proof, int from, int to) {
            // Out-of-range or identical indexes are rejected before proof is touched.
            if (from < 0 || to < 0 || from >= graph.Nodes.Count || to >= graph.Nodes.Count || from == to) return false;
            var source = graph.Nodes[from];
            var target = graph.Nodes[to];
            proof.from = source.Position;
            proof.to = target.Position;
            var edge = source.Edges.FirstOrDefault(candidate => candidate.To == to);
            if (edge == null) {
                // A newly created edge is a drop when the target lies more than 0.6 below the
                // source, and a jump otherwise. It is one-way and unverified.
                var kind = target.Position.y < source.Position.y - 0.6f ? PassageKind.Drop : PassageKind.Jump;
                graph.Connect(from, to, kind, false, false);
                edge = source.Edges.First(candidate => candidate.To == to);
            }
            // An existing edge of any other kind is not bound, although the proof endpoints have
            // already been written.
            if (edge.Kind != PassageKind.Jump && edge.Kind != PassageKind.Drop) return false;
            // Even a previously verified jump or drop is reset to unverified.
            edge.Verified = false;
            candidates[(source.Key, target.Key)] = edge;
            return true;
        }
    }
}
