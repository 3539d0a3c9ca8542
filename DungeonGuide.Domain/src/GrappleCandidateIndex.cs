/*
 * Builds grapple search inputs in three budgeted passes over a GrappleRouteTopology. The first
 * pass takes a bounding box of the goal nodes. The second indexes boundary landing nodes by
 * rounded ground cell and grows a landing bounding box. The third keeps boundary source nodes
 * within range of the landing box, sorted by squared distance to the goal box. Ranking reads both
 * boxes, so the passes must run in this order. Each pass waits on the FrameWorkBudget by yielding
 * null, so Build must be enumerated to completion before Columns or Sources are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGuide
{
    /// <summary>Indexes boundary landings by ground column and ranks launch sources
    /// within range, spreading the work over frames.</summary>
    internal sealed class GrappleCandidateIndex
    {
        /// <summary>
        /// Ordered by score, then by node index, so sources at equal distance come out with the
        /// lower node index first.
        /// </summary>
        private readonly SortedSet<(float score, int node)> _sources = new SortedSet<(float, int)>();
        private Point _landingMin;
        private Point _landingMax;
        private Point _goalMin;
        private Point _goalMax;

        /// <summary>Gets the landing locations grouped by projected ground cell.</summary>
        public Dictionary<(int, int), List<int>> Columns { get; } =
            new Dictionary<(int, int), List<int>>();

        /// <summary>Gets bounded sources in increasing distance to the goal bounds.</summary>
        public IEnumerable<int> Sources => _sources.Select(source => source.node);

        public IEnumerable<object> Build(NavGraph graph, GrappleRouteTopology topology,
                                         float spacing, float range, RoutePolicy policy,
                                         FrameWorkBudget work)
        {
            // Starting from inverted infinite boxes lets the first Expand adopt the first point; a
            // pass that sees no point leaves its box inverted.
            _landingMin = _goalMin = new Point(float.PositiveInfinity, float.PositiveInfinity,
                                                float.PositiveInfinity);
            _landingMax = _goalMax = new Point(float.NegativeInfinity, float.NegativeInfinity,
                                                float.NegativeInfinity);
            foreach (object step in ReadGoalBounds(graph, topology, work)) yield return step;
            foreach (object step in IndexLandings(graph, topology, spacing, policy, work))
                yield return step;
            foreach (object step in RankLaunches(graph, topology, spacing, range, policy, work))
                yield return step;
        }

        private IEnumerable<object> ReadGoalBounds(NavGraph graph, GrappleRouteTopology topology,
                                                    FrameWorkBudget work)
        {
            foreach (int node in topology.Goals)
            {
                // When the budget is spent, this yields null and resumes in a fresh frame; the
                // same pattern guards each unit of work in the other passes.
                while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                Expand(graph.Nodes[node].Position, ref _goalMin, ref _goalMax);
            }
        }

        private IEnumerable<object> IndexLandings(NavGraph graph, GrappleRouteTopology topology,
                                                  float spacing, RoutePolicy policy,
                                                  FrameWorkBudget work)
        {
            Predicate<int> member = topology.IsLanding;
            foreach (int node in topology.Landings)
            {
                while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                if (GrappleLaunchBoundary.Contains(graph, node, spacing, policy, member))
                    IndexLanding(graph.Nodes[node].Position, node, spacing);
            }
        }

        private IEnumerable<object> RankLaunches(NavGraph graph, GrappleRouteTopology topology,
                                                 float spacing, float range, RoutePolicy policy,
                                                 FrameWorkBudget work)
        {
            Predicate<int> member = topology.IsSource;
            foreach (int node in topology.Sources)
            {
                while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
                Point p = graph.Nodes[node].Position;
                // With no indexed landing, the landing box is still inverted, the distance comes
                // out infinite, and no source is ranked.
                if (InRange(p, range) && GrappleLaunchBoundary.Contains(graph, node, spacing,
                                                                         policy, member))
                    _sources.Add((DistanceSquared(p, _goalMin, _goalMax), node));
            }
        }

        private bool InRange(Point source, float range)
        {
            return DistanceSquared(source, _landingMin, _landingMax) <= range * range;
        }
        private void IndexLanding(Point position, int node, float spacing)
        {
            // Math.Round sends midpoints to even: with spacing 1.5, x of 2.25 gives 1.5 and column
            // 2, and x of 3.75 gives 2.5 and also column 2.
            int column = (int)Math.Round(position.x / spacing);
            int row = (int)Math.Round(position.z / spacing);
            var key = (column, row);
            if (!Columns.TryGetValue(key, out List<int> nodes))
            {
                nodes = new List<int>();
                Columns.Add(key, nodes);
            }
            nodes.Add(node);
            Expand(position, ref _landingMin, ref _landingMax);
        }
        private static void Expand(Point point, ref Point min, ref Point max)
        {
            min = new Point(Math.Min(min.x, point.x), Math.Min(min.y, point.y),
                            Math.Min(min.z, point.z));
            max = new Point(Math.Max(max.x, point.x), Math.Max(max.y, point.y),
                            Math.Max(max.z, point.z));
        }
        /// <summary>
        /// Distance from a point to an axis-aligned box is zero on any axis where the point lies
        /// between min and max. A point at x 5 against a box spanning x 0 to 2 gives dx of 3 and
        /// adds 9.
        /// </summary>
        private static float DistanceSquared(Point point, Point min, Point max)
        {
            float dx = Math.Max(0f, Math.Max(min.x - point.x, point.x - max.x));
            float dy = Math.Max(0f, Math.Max(min.y - point.y, point.y - max.y));
            float dz = Math.Max(0f, Math.Max(min.z - point.z, point.z - max.z));
            return dx * dx + dy * dy + dz * dz;
        }
    }
}
