/*
 * Maps a graph and floor pair to one disposable resource. Retain keeps the entries for the given
 * graph whose floor is listed, plus the displayed resource, and disposes and removes the rest.
 * Expired keys are gathered first and removed afterwards, because a Dictionary cannot change while
 * it is enumerated.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Owns one disposable resource per graph floor and protects the displayed resource.</summary>
  internal sealed class FloorResourceCache<T> : IDisposable where T : class, IDisposable {
    private readonly Dictionary<(NavGraph graph,int floor),T> _resources=new Dictionary<(NavGraph,int),T>();
    private readonly List<(NavGraph graph,int floor)> _expired=new List<(NavGraph,int)>();

    public int Count { get { return _resources.Count; } }
    /// <summary>
    /// This is a live view of the dictionary, so enumerating it across Add or Retain throws.
    /// </summary>
    public IEnumerable<T> Resources { get { return _resources.Values; } }
    public bool TryGet(NavGraph graph,int floor,out T resource) { return _resources.TryGetValue((graph,floor),out resource); }
    /// <summary>
    /// Dictionary.Add throws on a key already present.
    /// </summary>
    public void Add(NavGraph graph,int floor,T resource) { _resources.Add((graph,floor),resource); }

    public void Retain(NavGraph graph,IReadOnlyList<int> floors,T displayed) {
      CollectExpired(graph,floors,displayed);
      DisposeExpired();
    }

    private void CollectExpired(NavGraph graph,IReadOnlyList<int> floors,T displayed) {
      _expired.Clear();
      foreach(var item in _resources) {
        if (ReferenceEquals(item.Key.graph,graph) && Contains(floors,item.Key.floor)) continue;
        // Compared by reference, so the displayed resource survives even under another graph or an
        // unlisted floor.
        if (!ReferenceEquals(item.Value,displayed)) _expired.Add(item.Key);
      }
    }

    private static bool Contains(IReadOnlyList<int> floors,int floor) {
      for(int index=0;index<floors.Count;index++) if (floors[index]==floor) return true;
      return false;
    }

    private void DisposeExpired() {
      foreach(var key in _expired) { _resources[key].Dispose(); _resources.Remove(key); }
      _expired.Clear();
    }

    public void Dispose() {
      // Disposes every entry, the displayed one included.
      foreach(var resource in _resources.Values) resource.Dispose();
      _resources.Clear();_expired.Clear();
    }
  }
}
