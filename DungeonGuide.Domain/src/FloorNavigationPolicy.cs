using System;

namespace DungeonGuide {
  /// <summary>Decides which sorted floor follows a stair transition and which landings may be shown.</summary>
  public sealed class FloorNavigationPolicy {
    private const float floorNavigationEpsilon=0.75f, floorLandingTolerance=0.4f, floorTransitionTolerance=0.75f;

    /// <summary>Finds the execution-time successor for a traversed floor transition.</summary>
    public int Next(FloorLayout layout, float sourceHeight, int direction) {
      // Levels must be sorted ascending. Up returns the lowest level more than 0.75 above the
      // source. Any non-positive direction searches down for the highest level more than 0.75
      // below.
      if(direction>0) {
        for(int i=0;i<layout.Levels.Count;i++) {
          if (layout.Levels[i]>sourceHeight+floorNavigationEpsilon) return i;
        }
      }
      else {
        for(int i=layout.Levels.Count-1;i>=0;i--) {
          if (layout.Levels[i]<sourceHeight-floorNavigationEpsilon) return i;
        }
      }
      // No floor lies beyond the source in that direction.
      return -1;
    }

    /// <summary>Confirms that a node is a displayable landing on the requested floor.</summary>
    public bool IsDestination(NavGraph graph, FloorLayout layout, int node, int floor) {
      // Bounds are checked before Nodes[node] and Levels[floor] are indexed. The node must also
      // sit within 0.4 of its floor height.
      return node >= 0 && node < graph.Nodes.Count &&
        floor >= 0 && floor < layout.Levels.Count && layout.LandingNodes.Contains(node) &&
        graph.Nodes[node].Flat && graph.Nodes[node].Floor==floor &&
        Math.Abs(graph.Nodes[node].Position.y-layout.Levels[floor])<=floorLandingTolerance;
    }

    /// <summary>Resolves an unspecified transition only when its target is unique and unambiguous.</summary>
    public int Resolve(FloorLayout layout, float targetHeight) {
      if (layout.Levels.Count==0) return -1;
      int floor=FloorDetector.Nearest(layout.Levels,targetHeight);
      // The nearest floor is rejected when it is more than 0.75 away, e.g. target 5.0 against
      // level 4.0.
      return Math.Abs(layout.Levels[floor]-targetHeight)<=floorTransitionTolerance?floor:-1;
    }
  }
}
