/*
 * Prepares grapple routing in one budgeted build. It first indexes the predecessors of every
 * policy-allowed edge, then runs a breadth-first search forward from the start. It collects goals
 * by testing each node index in order. Only when some goal is unreachable from the start does it
 * run a second breadth-first search backward from all goals. Both searches store parent maps,
 * which Join splices into one route. Every unit of work waits on the FrameWorkBudget by yielding
 * null, and Join and the landing queries depend on Build having been enumerated to the end.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide
{
    /// <summary>Finds one shortest corridor-to-goal route that contains reachable grapple pairs.</summary>
    internal sealed class GrappleRouteTopology
    {
        /// <summary>
        /// Parent of each node reached from the start, with -1 marking the start itself.
        /// </summary>
        private readonly Dictionary<int, int> _fromStart = new Dictionary<int, int>();
        /// <summary>
        /// Next node toward a goal for each node that can reach one, with -1 marking a goal.
        /// </summary>
        private readonly Dictionary<int, int> _towardGoal = new Dictionary<int, int>();

        /// <summary>Gets target goals in deterministic graph order.</summary>
        public List<int> Goals { get; } = new List<int>();
        public IEnumerable<int> Sources => _fromStart.Keys;

        /// <summary>True when the node is reachable from the start.</summary>
        public bool IsSource(int node) => _fromStart.ContainsKey(node);
        /// <summary>
        /// A landing can reach a goal but is not reachable from the start through allowed edges.
        /// </summary>
        public bool IsLanding(int node) => !_fromStart.ContainsKey(node) &&
                                            _towardGoal.ContainsKey(node);
        public IEnumerable<int> Landings
        {
            get { foreach (int node in _towardGoal.Keys) if (IsLanding(node)) yield return node; }
        }
        public bool HasLandings { get; private set; }

        public IEnumerable<object> Build(NavGraph graph, int start, Predicate<int> target,
                                          RoutePolicy policy, FrameWorkBudget work)
        {
            var reverse = new Dictionary<int, List<int>>();
            foreach (object step in IndexIncoming(graph, policy, reverse, work)) yield return step;
            foreach (object step in Traverse(new[] { start }, _fromStart,
                                             node => Outgoing(graph, node, policy), work))
                yield return step;
            List<int> goals = Goals;
            foreach (object step in CollectGoals(graph.Nodes.Count, target, goals, work)) yield return step;
            // If every goal is reachable from the start, the backward search is skipped and
            // Landings stays empty.
            if (!HasLandings) yield break;
            foreach (object step in Traverse(goals, _towardGoal,
                                             node => reverse.TryGetValue(node, out List<int> parents)
                                                         ? parents : Array.Empty<int>(), work))
                yield return step;
        }

        private IEnumerable<object> CollectGoals(int count, Predicate<int> target,
                                                 List<int> goals, FrameWorkBudget work)
        {
            for (int i = 0; i < count; i++)
            {
                while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                if (target(i))
                {
                    goals.Add(i);
                    // Any goal missing from the forward search means the route needs a grapple
                    // somewhere.
                    HasLandings |= !_fromStart.ContainsKey(i);
                }
            }
        }
        public List<int> Join(int launch, int landing)
        {
            var route = new List<int>();
            // Returns an empty list when launch was not reached from the start or landing is not a
            // landing.
            if (!_fromStart.ContainsKey(launch) || !IsLanding(landing)) return route;
            AppendChain(route, _fromStart, launch);
            // The launch chain runs back to the start, so it is reversed. For example, start 0, 1,
            // launch 2 plus landing 5, 6, goal 7 joins as 0, 1, 2, 5, 6, 7.
            route.Reverse();
            AppendChain(route, _towardGoal, landing);
            return route;
        }
        private static void AppendChain(List<int> route, Dictionary<int, int> parents, int node)
        {
            // Stops at the -1 parent stored for a search root.
            while (node >= 0) { route.Add(node); node = parents[node]; }
        }
        private static IEnumerable<int> Outgoing(NavGraph graph, int node, RoutePolicy policy)
        {
            foreach (NavEdge edge in graph.Nodes[node].Edges)
                if (policy.Allows(edge)) yield return edge.To;
        }

        private static IEnumerable<object> IndexIncoming(NavGraph graph, RoutePolicy policy,
                                                          Dictionary<int, List<int>> reverse,
                                                          FrameWorkBudget work)
        {
            for (int source = 0; source < graph.Nodes.Count; source++)
            {
                while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                foreach (NavEdge edge in graph.Nodes[source].Edges)
                {
                    while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                    if (!policy.Allows(edge)) continue;
                    if (!reverse.TryGetValue(edge.To, out List<int> predecessors))
                    {
                        predecessors = new List<int>();
                        reverse.Add(edge.To, predecessors);
                    }
                    predecessors.Add(source);
                }
            }
        }
        private static IEnumerable<object> Traverse(IEnumerable<int> roots,
                                                     Dictionary<int, int> parents,
                                                     Func<int, IEnumerable<int>> adjacent,
                                                     FrameWorkBudget work)
        {
            var queue = new Queue<int>();
            foreach (int root in roots)
            {
                while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                // All roots begin at distance zero, so the backward search links each node toward
                // its nearest goal by edge count.
                parents[root] = -1;
                queue.Enqueue(root);
            }
            while (queue.Count > 0)
            {
                int node = queue.Dequeue();
                foreach (int next in adjacent(node))
                {
                    while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                    // The first discovery wins, so each parent lies one step closer to a root
                    // along a shortest path in edge count.
                    if (parents.ContainsKey(next)) continue;
                    parents.Add(next, node);
                    queue.Enqueue(next);
                }
            }
        }
    }
}
