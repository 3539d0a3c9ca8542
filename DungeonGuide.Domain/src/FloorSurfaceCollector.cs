/*
 * Splits flat nodes into surfaces by breadth-first search along verified traversal and stair
 * edges. Each result records average height, node count as area, and landings, which is the shape
 * FloorLevelSelector.Select takes.
 */
using System.Collections.Generic;
using System.Threading;

namespace DungeonGuide {
  /// <summary>Links verified horizontal movement into flat landing surfaces for floor analysis.</summary>
  internal static class FloorSurfaceCollector {
    private const int minimumLandings=4;
    private const float floorSurfaceTolerance=0.35f;

    internal static List<(float height,int area,List<int> landings)> Collect(NavGraph graph,float spacing,int minimum,FloorLandingDetector landingDetector,CancellationToken cancellationToken) {
      List<(float height,int area,List<int> landings)> values=new List<(float,int,List<int>)>();
      HashSet<int> visited=new HashSet<int>();
      for(int start=0;start<graph.Nodes.Count;start++) {
        cancellationToken.ThrowIfCancellationRequested();
        // The visited set is shared by all seeds, so each flat node joins at most one surface. Add
        // also claims the seed.
        if (!graph.Nodes[start].Flat || !visited.Add(start)) continue;
        List<int> surface=CollectSurface(graph,start,visited,cancellationToken);
        // minimum counts nodes, and the next test requires four landings.
        if (surface.Count<minimum) continue;
        List<int> landings=landingDetector.Find(graph,surface,spacing,cancellationToken);
        if (landings.Count<minimumLandings) continue;
        values.Add((AverageHeight(graph,surface,cancellationToken),surface.Count,landings));
      }
      return values;
    }

    private static List<int> CollectSurface(NavGraph graph,int start,HashSet<int> seen,CancellationToken cancellationToken) {
      // Tolerance is measured from the seed: with a seed at 0, a node at 0.3 joins but one at 0.4
      // does not, even when reached through 0.3.
      float height=graph.Nodes[start].Position.y;
      List<int> surface=new List<int>();
      Queue<int> queue=new Queue<int>();
      queue.Enqueue(start);
      while(queue.Count>0) {
        cancellationToken.ThrowIfCancellationRequested();
        int current=queue.Dequeue(); surface.Add(current);
        foreach(NavEdge edge in graph.Nodes[current].Edges) {
          cancellationToken.ThrowIfCancellationRequested();
          NavNode next=graph.Nodes[edge.To];
          // Marking at enqueue time keeps a node from being queued twice.
          if (edge.Verified && (edge.Kind==PassageKind.FloorTraversal || edge.Kind==PassageKind.Stairs) && next.Flat && System.Math.Abs(next.Position.y-height)<floorSurfaceTolerance && seen.Add(edge.To)) queue.Enqueue(edge.To);
        }
      }
      return surface;
    }

    private static float AverageHeight(NavGraph graph,List<int> members,CancellationToken cancellationToken) {
      float total=0f;
      foreach(int index in members) { cancellationToken.ThrowIfCancellationRequested();total+=graph.Nodes[index].Position.y; }
      // members always holds the seed, so the count is never zero.
      return total/members.Count;
    }
  }
}
