/*
 * Only cell 2 * 4 + 2 of the 4-wide raster is owned, by node 0. Resolve returns that node at (0.6,
 * 0.6) once it is revealed or when reveal-all is set, and returns null at (0.1, 0.6) even with
 * reveal-all.
 */
using Xunit;

namespace DungeonGuide.Tests;

public class WaypointMapPolicyTests
{
    [Fact]
    public void FogHidesTheNodeUnlessRevealAll()
    {
        var graph = new NavGraph();
        graph.Nodes.Add(new NavNode(new Point(1, 0, 1)));
        var raster = new FloorPlanRaster(4, 0, new Point(0, 0, 0), 8f) { Graph = graph };
        raster.Owners[2 * 4 + 2] = 1;
        var exploration = new Exploration();
        Assert.Null(WaypointMapPolicy.Resolve(raster, 0.6f, 0.6f, exploration, false));
        Assert.Same(graph.Nodes[0], WaypointMapPolicy.Resolve(raster, 0.6f, 0.6f, exploration, true));
        Assert.Null(WaypointMapPolicy.Resolve(raster, 0.1f, 0.6f, exploration, true));
        exploration.Reveal(graph.Nodes[0]);
        Assert.Same(graph.Nodes[0], WaypointMapPolicy.Resolve(raster, 0.6f, 0.6f, exploration, false));
    }
}
