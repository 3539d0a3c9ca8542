/*
 * Turns flat-surface samples into sorted floor heights. Heights are rounded into bins whose areas
 * are summed, and the bins are visited largest area first. A bin is kept only if it reaches the
 * minimum and lies more than the tolerance from every height kept so far. If nothing qualifies,
 * the median node height is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DungeonGuide {
  /// <summary>Chooses distinct floor heights from the collected flat surfaces, largest area first.</summary>
  internal static class FloorLevelSelector {
    private const float floorResolution=4f, floorDistinctionTolerance=2f;

    internal static List<float> Select(NavGraph graph, List<(float height, int area, List<int> landings)> surfaces, int minimum, CancellationToken cancellationToken) {
      // Bins are quarter units wide: 3.1 becomes round(12.4)=12, so 3.0, and 3.2 becomes
      // round(12.8)=13, so 3.25.
      List<(float height, int area)> bins = surfaces.GroupBy(s => (int)Math.Round(s.height * floorResolution)).Select(g => (g.Key / floorResolution, g.Sum(s => s.area))).OrderByDescending(g => g.Item2).ToList();
      List<float> heights = new List<float>();
      foreach ((float height, int area) in bins) {
        cancellationToken.ThrowIfCancellationRequested();
        // Larger bins are accepted first, so a smaller bin near one wins nothing: with 3.0 kept,
        // 4.5 is dropped because 1.5 is not above 2.
        if (area >= minimum && heights.All(h => Math.Abs(h - height) > floorDistinctionTolerance)) {
          heights.Add(height);
        }
      }
      if (heights.Count==0 && graph.Nodes.Count>0) {
        // Picks the node at index Count/2 of the height order, the median for odd counts and the
        // upper middle for even.
        heights.Add(graph.Nodes.OrderBy(n => n.Position.y).ElementAt(graph.Nodes.Count/2).Position.y);
      }
      heights.Sort();
      return heights;
    }
  }
}
