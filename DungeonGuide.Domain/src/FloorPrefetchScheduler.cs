/*
 * Picks at most one floor per call for background preparation from targets whose first entry is
 * the current floor. Unready floors among the priority entries are tried first, using a rotating
 * cursor. After that, later entries are scanned in order, alternating with a refresh pass that
 * picks an already ready floor with its own cursor. Cursors and alternation persist until Reset.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Chooses one background floor-preparation step without forcing foreground state.</summary>
  internal sealed class FloorPrefetchScheduler {
    private int _priorityCursor, _refreshCursor;
    private bool _refreshNext;
    public bool TrySelect(IReadOnlyList<int> targets, int priorityCount, bool foregroundReady, Func<int,bool> isReady, FrameWorkBudget budget, out int floor) {
      floor=-1;
      // The budget step is consumed even when no floor is then returned.
      if (!foregroundReady || targets.Count<=1 || !budget.TryStartWork()) return false;
      // priorityCount 0 becomes 1, so only index 0 counts as priority and TryPriority has nothing
      // to scan.
      int priorityEnd=Math.Min(targets.Count,Math.Max(1,priorityCount));
      if (TryPriority(targets,priorityEnd,isReady,out floor)) return true;
      return TryDistantOrRefresh(targets,priorityEnd,isReady,out floor);
    }

    private bool TryPriority(IReadOnlyList<int> targets, int end, Func<int,bool> isReady, out int floor) {
      // Priority entries skip the current floor; a rotating cursor keeps any one of them from starving.
      int count=end-1;
      for(int i=0;i<count;i++) {
        // With targets [5,4,6,3] and end 3, count is 2 and indexes 1 and 2 are tried. If 4 is
        // picked, the cursor becomes 1, so 6 is tried first next time.
        int candidate=(_priorityCursor+i)%count;
        if (isReady(targets[candidate+1])) continue;
        _priorityCursor=(candidate+1)%count; floor=targets[candidate+1]; return true;
      }
      floor=-1; return false;
    }

    private bool TryDistantOrRefresh(IReadOnlyList<int> targets, int start, Func<int,bool> isReady, out int floor) {
      if (_refreshNext && TryRefresh(targets,isReady,out floor)) { _refreshNext=false; return true; }
      // After a distant pick the next call tries refresh first, so the two alternate while both
      // have candidates.
      if (TryDistant(targets,start,isReady,out floor)) { _refreshNext=true; return true; }
      return TryRefresh(targets,isReady,out floor);
    }

    private static bool TryDistant(IReadOnlyList<int> targets, int start, Func<int,bool> isReady, out int floor) {
      for(int i=start;i<targets.Count;i++) if (!isReady(targets[i])) { floor=targets[i]; return true; }
      floor=-1; return false;
    }

    /// <summary>
    /// Scans every entry but index 0 and, unlike the other passes, picks floors whose isReady is
    /// true.
    /// </summary>
    private bool TryRefresh(IReadOnlyList<int> targets, Func<int,bool> isReady, out int floor) {
      int count=targets.Count-1;
      for(int i=0;i<count;i++) {
        int candidate=(_refreshCursor+i)%count;
        if (!isReady(targets[candidate+1])) continue;
        _refreshCursor=(candidate+1)%count; floor=targets[candidate+1]; return true;
      }
      floor=-1; return false;
    }

    public void Reset() { _priorityCursor=_refreshCursor=0; _refreshNext=false; }
  }
}
