/*
 * Holds a directed navigation graph. Nodes live in a list and are addressed by index, and each
 * node owns its outgoing edges. Connect adds one edge or a pair of edges, and Nearest finds the
 * closest node within a distance limit.
 */
namespace DungeonGuide {
    public sealed class NavEdge {
        public int To;
        public PassageKind Kind;
        public bool Verified;
        public string Obstacle;
        public NavEdge(int to, PassageKind kind, bool verified, string obstacle = null) { To = to; Kind = kind; Verified = verified; Obstacle = obstacle; }
    }

    public sealed class NavGraph {
        public readonly System.Collections.Generic.List<NavNode> Nodes = new System.Collections.Generic.List<NavNode>();
        /// <summary>
        /// Both directions get the same kind, verified flag and obstacle. With bidirectional false,
        /// only the a→b edge is added.
        /// </summary>
        public void Connect(int a, int b, PassageKind kind = PassageKind.Walk, bool verified = true, bool bidirectional = true, string obstacle = null) {
            Add(a, b, kind, verified, obstacle);
            if (bidirectional) Add(b, a, kind, verified, obstacle);
        }
        void Add(int a, int b, PassageKind kind, bool verified, string obstacle) {
            // Self-loops are dropped without notice, and so is a second edge to the same target,
            // so an existing edge keeps its original kind and flag. Out-of-range indexes throw
            // from the list.
            if (a == b || Nodes[a].Edges.Exists(e => e.To == b)) return;
            Nodes[a].Edges.Add(new NavEdge(b, kind, verified, obstacle));
        }
        /// <summary>
        /// Returns -1 when no node is strictly closer than limit. The limit shrinks to each better
        /// distance found, so on a tie the earlier index wins.
        /// </summary>
        public int Nearest(Point p, float limit) {
            int best = -1;
            for (int i = 0; i < Nodes.Count; i++) {
                float d = Point.Distance(p, Nodes[i].Position);
                if (d < limit) { best = i; limit = d; }
            }
            return best;
        }
    }

    public sealed class NavNode {
        public string Key { get; }
        public Point Position;
        public readonly System.Collections.Generic.List<NavEdge> Edges = new System.Collections.Generic.List<NavEdge>();
        public bool Flat;
        public int Floor;
        /// <summary>
        /// Key is computed once from the starting position, so later changes to Position do not
        /// update it.
        /// </summary>
        public NavNode(Point p, bool flat = true) { Position = p; Key = Point.Key(p); Flat = flat; }
    }
}
