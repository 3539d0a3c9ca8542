/*
 * Node 0 sits on floor 0 and node 1 sits on floor 1, with only node 0 revealed. Select then
 * returns -1 as its second value unless the reveal flag is set, in which case it returns 1. The
 * group lists the nodes in reverse order.
 */
using Xunit;

namespace DungeonGuide.Tests;

public class StairMarkerSelectionTests
{
    [Fact]
    public void FoggedLandingIsNotDrawnUnlessRevealed()
    {
        var graph = new NavGraph();
        graph.Nodes.Add(new NavNode(new Point(0, 0, 0)) { Floor = 0 });
        graph.Nodes.Add(new NavNode(new Point(1, 4, 0)) { Floor = 1 });
        var group = new StairMarkerGroup();
        group.Nodes.AddRange(new[] { 1, 0 });
        var exploration = new Exploration();
        exploration.Reveal(graph.Nodes[0]);
        Assert.Equal((0, -1), StairMarkerSelection.Select(graph, group, exploration, false));
        Assert.Equal((0, 1), StairMarkerSelection.Select(graph, group, exploration, true));
    }
}
