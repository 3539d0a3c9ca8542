/*
 * Finds the cheapest route with Dijkstra's search from a start node to the first node a target
 * predicate accepts. RoutePolicy passes only verified edges and adds a penalty by passage kind to
 * each straight-line length. RouteCursor picks the route index nearest the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGuide {
    public sealed class RoutePlanner {
        public List<int> Find(NavGraph graph, int start, Predicate<int> target, RoutePolicy policy) {
            // An out-of-range start returns the same empty list as an unreachable target.
            if (start < 0 || start >= graph.Nodes.Count) return new List<int>();
            var distance = new float[graph.Nodes.Count];
            var parent = new int[graph.Nodes.Count];
            for (int i = 0; i < distance.Length; i++) { distance[i] = float.PositiveInfinity; parent[i] = -1; }
            // The sorted set is a priority queue ordered by cost, then node id; an entry is found
            // only by its exact pair.
            var queue = new SortedSet<(float, int)>(); distance[start] = 0; queue.Add((0, start));
            while (queue.Count > 0) {
                var (d, n) = queue.Min; queue.Remove((d, n));
                if (target(n)) {
                    var route = new List<int>();
                    for (int cur = n; cur != -1; cur = parent[cur]) route.Add(cur);
                    route.Reverse(); return route;
                }
                foreach (var e in graph.Nodes[n].Edges) {
                    if (!policy.Allows(e)) continue;
                    int m = e.To; float wanted = d + Point.Distance(graph.Nodes[n].Position, graph.Nodes[m].Position) + policy.Penalty(e);
                    if (wanted >= distance[m]) continue;
                    // The stale entry goes before the cost changes, since the set finds it by the
                    // old key. A 2 m jump costs 2 + 15 = 17.
                    queue.Remove((distance[m], m)); distance[m] = wanted; parent[m] = n; queue.Add((wanted, m));
                }
            }
            return new List<int>();
        }
    }
    public sealed class RoutePolicy {
        public bool Allows(NavEdge e) => e.Verified;
        public float Penalty(NavEdge e) => e.Kind == PassageKind.Breakable ? 25 : (e.Kind == PassageKind.Jump || e.Kind == PassageKind.Drop) ? 15 : e.Kind == PassageKind.Door ? 3 : 0;
    }
    public sealed class RouteCursor { public int Nearest(NavGraph graph, IReadOnlyList<int> route, Point player) { int best=0; float near=float.MaxValue; for(int i=0;i<route.Count;i++){ float d=Point.Distance(player,graph.Nodes[route[i]].Position); if(d<near){near=d;best=i;}} return best; } }
}
