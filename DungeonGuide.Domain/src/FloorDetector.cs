/*
 * Finds the floor levels of a nav graph. It collects candidate surfaces, selects level heights
 * from them, sets each node's Floor to the nearest level, and then keeps only those landing nodes
 * that lie close to their own level. The nodes of the given graph are changed in place, and
 * cancellation is checked throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DungeonGuide
{
    public sealed class FloorDetector
    {
        private readonly FloorLandingDetector _landingDetector;
        public FloorDetector(FloorLandingDetector landingDetector)
        {
            _landingDetector = landingDetector;
        }

        public FloorLayout Detect(NavGraph graph, float spacing, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Surfaces need at least 16 square units of cells, and never fewer than 6 cells:
            // spacing 1 gives 16, spacing 0.5 gives 64, and spacing 2 gives 4, which rises to 6.
            var requiredCells = Math.Max(6, (int)Math.Ceiling(16f / (spacing * spacing)));
            var surfaces = FloorSurfaceCollector.Collect(
                graph, spacing, requiredCells, _landingDetector, cancellationToken);
            var heights = FloorLevelSelector.Select(graph, surfaces, requiredCells, cancellationToken);

            var layout = new FloorLayout();
            layout.Levels.AddRange(heights);
            AssignNodeFloors(graph, layout, cancellationToken);
            RegisterLandings(graph, layout, surfaces, cancellationToken);
            return layout;
        }

        private static void AssignNodeFloors(NavGraph graph, FloorLayout layout, CancellationToken cancellationToken)
        {
            foreach (var node in graph.Nodes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Floor is an index into Levels; with no levels every node gets 0.
                node.Floor = Nearest(layout.Levels, node.Position.y);
            }
        }

        private static void RegisterLandings(
            NavGraph graph, FloorLayout layout, List<(float Height, int Area, List<int> Landings)> surfaces, CancellationToken cancellationToken)
        {
            foreach (var surface in surfaces)
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var index in surface.Landings)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var node = graph.Nodes[index];
                    // The count check avoids indexing an empty Levels list. A landing is kept only
                    // within 0.4 units vertically of its node's level, and indices are graph node
                    // positions.
                    if (layout.Levels.Count > 0 && Math.Abs(node.Position.y - layout.Levels[node.Floor]) <= 0.4f)
                        layout.LandingNodes.Add(index);
                }
            }
        }

        /// <summary>
        /// A strict less-than makes ties go to the lower index, and an empty list returns 0. Levels
        /// [0, 3, 6] and y 4.4 give distances 4.4, 1.4 and 1.6, so the result is 1.
        /// </summary>
        public static int Nearest(IReadOnlyList<float> levels, float y)
        {
            var best = 0;
            var distance = float.MaxValue;
            for (var i = 0; i < levels.Count; i++)
            {
                var candidate = Math.Abs(levels[i] - y);
                if (candidate < distance) { best = i; distance = candidate; }
            }
            return best;
        }
    }
}
