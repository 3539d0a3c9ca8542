/*
 * Holds a dungeon scan's output: the navigation graph, node indices bucketed by grid column, and
 * traversal candidates keyed by endpoint pairs. The locator searches the 3 by 3 block of columns
 * around a point and returns the nearest node inside a spacing-based radius.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide;

internal sealed class ScanResult
{
    public readonly Dictionary<(int X, int Z), List<int>> Columns = new();
    public readonly Dictionary<(string From, string To), NavEdge> TraversalCandidates = new();
    public readonly SpecialPassageIndex SpecialPassages = new();
    public readonly NavGraph Graph;
    public float Spacing;
    public PassagePairCatalog Pairs;
    public bool Truncated;

    public ScanResult(NavGraph graph = null) => Graph = graph ?? new NavGraph();
}

/// <summary>
/// Finds the scan node containing a traversal endpoint using the spatial
/// bucket of the configured scan spacing rather than a dungeon-size scan.
/// </summary>
internal static class TraversalEndpointLocator
{
    public static int Find(ScanResult scan, Point position)
    {
        // The radius starts at 85% of spacing plus 0.1, so spacing 2 gives 1.8. Each closer node
        // lowers it, so the nearest node strictly inside wins, the first one found wins ties, and
        // -1 means none.
        var threshold = scan.Spacing * 0.85f + 0.1f;
        var found = -1;
        foreach (var index in Nearby(scan, position))
        {
            var distance = Point.Distance(position, scan.Graph.Nodes[index].Position);
            if (distance < threshold)
            {
                threshold = distance;
                found = index;
            }
        }
        return found;
    }

    private static IEnumerable<int> Nearby(ScanResult scan, Point position)
    {
        // The cell is the coordinate divided by spacing and rounded, so x 5.2 with spacing 2 falls
        // in column 3.
        var x = Mathf.RoundToInt(position.x / scan.Spacing);
        var z = Mathf.RoundToInt(position.z / scan.Spacing);
        for (var dx = -1; dx <= 1; dx++)
        for (var dz = -1; dz <= 1; dz++)
            if (scan.Columns.TryGetValue((x + dx, z + dz), out var nodes))
                foreach (var index in nodes)
                    yield return index;
    }
}
