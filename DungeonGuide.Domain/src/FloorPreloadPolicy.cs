using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Orders floors for preloading: the selected floor, the physical floor and its neighbours, then the rest by distance.</summary>
  internal static class FloorPreloadPolicy {
    /// <summary>Fills the target buffer and returns the number of immediate entries.</summary>
    public static int Fill(List<int> target, int physicalFloor, int selectedFloor, int floorCount) {
      target.Clear();
      // The selected floor always leads when valid.
      AddValid(target,selectedFloor,floorCount);
      bool hasPhysical=physicalFloor>=0 && physicalFloor<floorCount;
      if (hasPhysical) AddNeighborhood(target,physicalFloor,floorCount);
      // Immediate entries are the selected floor plus the physical floor and its neighbours.
      // Physical 3, selected 5, 8 floors gives [5,3,4,2], immediate 4, then 1,6,0,7.
      int immediate=target.Count;
      // When neither floor is valid, the list stays empty and 0 is returned.
      if (immediate>0) AddRemaining(target,hasPhysical?physicalFloor:selectedFloor,floorCount);
      return immediate;
    }

    private static void AddNeighborhood(List<int> target, int floor, int count) {
      AddValid(target,floor,count); AddValid(target,floor+1,count); AddValid(target,floor-1,count);
    }

    private static void AddRemaining(List<int> target, int center, int count) {
      for(int distance=1;distance<count;distance++){ AddValid(target,center+distance,count); AddValid(target,center-distance,count); }
    }

    private static void AddValid(List<int> target, int floor, int count) {
      // Duplicates and out-of-range floors are skipped.
      if (floor>=0 && floor<count && !target.Contains(floor)) target.Add(floor);
    }
  }
}
