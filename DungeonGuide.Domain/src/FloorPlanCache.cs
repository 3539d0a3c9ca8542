/*
 * Keeps one floor-plan build running and publishes the finished raster through Ready. Tick is
 * called repeatedly. When any input differs from the last call, the build is dropped and a fresh
 * raster and enumerator start. Each admitted budget step advances the enumerator once.
 */
using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Owns one floor-plan construction with an explicit per-frame work budget.</summary>
  internal sealed class FloorPlanCache : System.IDisposable {
    private NavGraph _graph;
    private int _floor=-1,_size;
    private float _spacing,_span;
    private Point _center;
    private FloorPlanRaster _pending;
    private IEnumerator<byte> _build;
    public FloorPlanRaster Ready { get; private set; }

    public void Tick(NavGraph graph, int floor, float spacing, int size, Point center, float span, FrameWorkBudget budget) {
      // The graph is compared by reference, and the centre's y is ignored.
      if (!ReferenceEquals(_graph,graph) || _floor!=floor || _size!=size || _spacing!=spacing || _span!=span || _center.x!=center.x || _center.z!=center.z) {
        _build?.Dispose();
        _graph=graph;_floor=floor;_size=size;_spacing=spacing;_span=span;_center=center;
        _pending=new FloorPlanRaster(size,floor,center,span);
        _build=new FloorPlanBuilder().Build(graph,spacing,_pending).GetEnumerator();
      }
      while(_build!=null && budget.TryStartWork()) {
        if (_build.MoveNext()) continue;
        // Ready keeps the previous raster until this point, so an older plan stays shown while a
        // new one builds.
        _build.Dispose();_build=null;Ready=_pending;_pending=null;
      }
    }

    public void Dispose() { _build?.Dispose();_build=null;_graph=null;_pending=Ready=null;_floor=-1; }
  }
}
