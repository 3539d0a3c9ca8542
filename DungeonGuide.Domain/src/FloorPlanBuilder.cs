/*
 * Fills a FloorPlanRaster as a lazy sequence where each yielded byte is one unit of work, so a
 * caller can advance it under a budget. Coverage comes first: every node on the raster's floor
 * paints a square of cells, and each bridgeable edge paints the box between its ends, with every
 * cell going to the nearer node. Boundary tracing then marks owned cells that face empty cells,
 * the grid edge or an unconnected owner. Stair marker grouping runs last.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Rasterizes one floor's verified walkable nodes and their connections into a plan grid.</summary>
  internal sealed class FloorPlanBuilder {
    private const float floorPlanDiagonalLimit=1.1f, floorPlanMinimumSpan=0.5f, floorPlanMaximumOffset=0.1f;

    /// <summary>Rasterizes a floor as resumable work without interrupting the render thread.</summary>
    public IEnumerable<byte> Build(NavGraph graph, float spacing, FloorPlanRaster raster) {
      raster.Graph=graph;
      foreach(byte chunk in RasterizeCoverage(graph,spacing,raster)) yield return chunk;
      foreach(byte chunk in TraceBoundaries(raster)) yield return chunk;
      foreach(byte chunk in new StairMarkerGrouping(graph,raster).Build()) yield return chunk;
    }

    private static bool Wall(FloorPlanRaster raster, int owner, int x, int y) {
      if (x<0 || y<0 || x>=raster.Size || y>=raster.Size) return true;
      int other=raster.Owners[y*raster.Size+x];
      // Owners hold node index plus one, so 0 is empty. A different owner counts as wall unless
      // its pair was recorded in Connections.
      return other==0 || (other!=owner && !raster.Connections.Contains((owner,other)));
    }

    private static IEnumerable<byte> Box(FloorPlanRaster raster, Point a, Point b, float half, int first, int second) {
      // Covers the cells whose centres, at index plus 0.5, fall inside the padded extent, clamped
      // to the grid; ceiling and floor keep partly covered cells out.
      int x0=Math.Max(0,(int)Math.Ceiling(raster.X(Math.Min(a.x,b.x)-half)-0.5f));
      int x1=Math.Min(raster.Size-1,(int)Math.Floor(raster.X(Math.Max(a.x,b.x)+half)-0.5f));
      int y0=Math.Max(0,(int)Math.Ceiling(raster.Y(Math.Min(a.z,b.z)-half)-0.5f));
      int y1=Math.Min(raster.Size-1,(int)Math.Floor(raster.Y(Math.Max(a.z,b.z)+half)-0.5f));
      float ax=raster.X(a.x), ay=raster.Y(a.z), bx=raster.X(b.x), by=raster.Y(b.z);
      for(int y=y0;y<=y1;y++) {
        yield return 0;
        for(int x=x0;x<=x1;x++) {
          float da=(x+0.5f-ax)*(x+0.5f-ax)+(y+0.5f-ay)*(y+0.5f-ay);
          float db=(x+0.5f-bx)*(x+0.5f-bx)+(y+0.5f-by)*(y+0.5f-by);
          // Ties go to first. For a single node a equals b, so every cell gets that node.
          raster.Owners[y*raster.Size+x]=(da<=db?first:second)+1;
        }
      }
    }

    private static IEnumerable<byte> RasterizeCoverage(NavGraph graph, float spacing, FloorPlanRaster raster) {
      // With spacing 1 the square is 0.88 wide, narrower than the spacing, so neighbouring nodes
      // stay apart unless an edge bridges them.
      float half=spacing*0.44f;
      for(int id=0;id<graph.Nodes.Count;id++) {
        yield return 0;
        NavNode node=graph.Nodes[id];
        if (node.Floor!=raster.Floor) continue;
        foreach(byte chunk in Box(raster,node.Position,node.Position,half,id,id)) yield return chunk;
        foreach(byte chunk in RasterizeConnections(graph,spacing,raster,id,half)) yield return chunk;
      }
    }

    private static IEnumerable<byte> RasterizeConnections(NavGraph graph, float spacing, FloorPlanRaster raster, int id, float half) {
      NavNode node=graph.Nodes[id];
      bool feature=false;
      foreach(NavEdge edge in node.Edges) {
        NavNode other=graph.Nodes[edge.To];
        // Checked on every edge before the bridge test, so a node with a cross-floor, stair
        // transition, breakable, jump or drop edge becomes a feature even when no box is painted.
        feature |= other.Floor!=node.Floor || StairMarkerPolicy.IsTransition(node,other,edge) || edge.Kind==PassageKind.Breakable || edge.Kind==PassageKind.Jump || edge.Kind==PassageKind.Drop;
        if (!CanBridge(node,other,edge,spacing)) continue;
        // Both directions are stored with the +1 offset used by Owners, so Wall sees the shared
        // border as open from either side.
        raster.Connections.Add((id+1,edge.To+1)); raster.Connections.Add((edge.To+1,id+1));
        // Painted only from the lower index, so a two-way pair is drawn once.
        if (id<edge.To) foreach(byte chunk in Box(raster,node.Position,other.Position,half,id,edge.To)) yield return chunk;
      }
      if (feature) raster.Features.Add(id);
    }

    private static IEnumerable<byte> TraceBoundaries(FloorPlanRaster raster) {
      for(int y=0;y<raster.Size;y++) {
        yield return 0;
        for(int x=0;x<raster.Size;x++) {
          int index=y*raster.Size+x, owner=raster.Owners[index];
          raster.Boundary[index]=owner!=0 && (Wall(raster,owner,x-1,y) || Wall(raster,owner,x+1,y) || Wall(raster,owner,x,y-1) || Wall(raster,owner,x,y+1));
        }
      }
    }

    private static bool CanBridge(NavNode node, NavNode other, NavEdge edge, float spacing) {
      float dx=Math.Abs(other.Position.x-node.Position.x), dz=Math.Abs(other.Position.z-node.Position.z);
      // With spacing 1, dx=1 and dz=0.05 gives a sum of 1.05 and a minor offset of 0.05, so it
      // bridges. dx=dz=0.5 fails on the 0.5 offset, so only near axis-aligned steps qualify.
      return other.Floor==node.Floor && edge.Verified && edge.Kind==PassageKind.FloorTraversal &&
             dx+dz<=spacing*floorPlanDiagonalLimit && dx+dz>=spacing*floorPlanMinimumSpan &&
             Math.Min(dx,dz)<=spacing*floorPlanMaximumOffset;
    }
  }
}
