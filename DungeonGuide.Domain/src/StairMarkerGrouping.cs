using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Whether an edge climbs stairs from one floor to another.</summary>
  internal static class StairMarkerPolicy {
    public static bool IsTransition(NavNode node, NavNode other, NavEdge edge) {
      return edge.Kind==PassageKind.Stairs && node.Floor!=other.Floor;
    }
  }

  /// <summary>
  /// Groups the stair transitions that leave a floor into one marker per staircase. A group holds
  /// both landings of each transition; transitions whose landing on this floor lies within
  /// groupRadius of a group's centre join that group.
  /// </summary>
  internal sealed class StairMarkerGrouping {
    private const float groupRadius=3f;
    private readonly NavGraph _graph;
    private readonly FloorPlanRaster _raster;

    public StairMarkerGrouping(NavGraph graph, FloorPlanRaster raster) { _graph=graph; _raster=raster; }

    /// <summary>One step per node, so a budget can stop between nodes.</summary>
    public IEnumerable<byte> Build() {
      _raster.StairGroups.Clear();
      for(int id=0;id<_graph.Nodes.Count;id++) {
        yield return 0;
        NavNode node=_graph.Nodes[id];
        if (node.Floor!=_raster.Floor) continue;
        foreach(NavEdge edge in node.Edges) {
          if (!StairMarkerPolicy.IsTransition(node,_graph.Nodes[edge.To],edge)) continue;
          StairMarkerGroup group=Near(node.Position);
          if (group==null) { group=new StairMarkerGroup(); _raster.StairGroups.Add(group); }
          if (!group.Nodes.Contains(id)) group.Nodes.Add(id);
          if (!group.Nodes.Contains(edge.To)) group.Nodes.Add(edge.To);
          group.Center=Center(group);
        }
      }
    }

    private StairMarkerGroup Near(Point position) {
      foreach(StairMarkerGroup group in _raster.StairGroups) {
        float dx=group.Center.x-position.x, dz=group.Center.z-position.z;
        if (dx*dx+dz*dz<=groupRadius*groupRadius) return group;
      }
      return null;
    }

    private Point Center(StairMarkerGroup group) {
      float x=0f, y=0f, z=0f;
      foreach(int id in group.Nodes) { Point p=_graph.Nodes[id].Position; x+=p.x; y+=p.y; z+=p.z; }
      int count=group.Nodes.Count;
      return new Point(x/count,y/count,z/count);
    }
  }
}
