/*
 * Builds a floor-plan raster through FloorPlanCache and paints it with FloorSurfaceRenderer,
 * keeping the shown surface until a pending replacement reports Ready.
 */
using UnityEngine;

namespace DungeonGuide
{
    // Owns one complete-floor plan and a double-buffered surface. A replacement is
    // published only after its complete plan and selected display mode are painted.
    internal sealed class ProjectedOverviewSurface : System.IDisposable
    {
        readonly FloorPlanCache _plan = new FloorPlanCache();
        FloorPlanRaster _candidate;
        FloorSurfaceRenderer _pending, _surface;
        public bool Ready => _surface != null;
        public FloorPlanRaster Raster { get; private set; }
        public Texture2D Texture => _surface?.Texture;

        public void SetMode(bool reveal) { _surface?.SetMode(reveal); _pending?.SetMode(reveal); }

        public void Tick(DungeonSession session, OverviewFrame frame, bool reveal, FrameWorkBudget budget)
        {
            _plan.Tick(session.Scan.Graph, frame.Floor, session.Scan.Spacing, OverviewStyle.TextureSize, frame.Center, frame.Span, budget);
            if (_plan.Ready == null) return;
            EnsureReplacement(_plan.Ready, budget);
            // The pending replacement is painted first, and the published surface only ticks while
            // no replacement is pending.
            var target = _pending ?? _surface;
            target?.Tick(session.OverviewExploration, session.VisitedRoomCoverage, reveal, budget);
            PublishReplacement();
        }

        void EnsureReplacement(FloorPlanRaster raster, FrameWorkBudget budget)
        {
            // A new renderer starts only for a different raster object and only when the budget
            // grants work; otherwise the existing pending renderer keeps painting.
            if (ReferenceEquals(_candidate, raster) || !budget.TryStartWork()) return;
            _pending?.Dispose();
            _candidate = raster;
            _pending = new FloorSurfaceRenderer(raster);
        }

        void PublishReplacement()
        {
            // Returns when there is no pending renderer or it is not Ready yet.
            if (!_pending?.Ready ?? true) return;
            _surface?.Dispose();
            _surface = _pending;
            _pending = null;
            // Raster is updated together with the surface, so callers always see the raster that
            // matches the shown texture.
            Raster = _candidate;
        }

        public void Dispose()
        {
            _pending?.Dispose(); _surface?.Dispose();
            _pending = _surface = null; _candidate = Raster = null; _plan.Dispose();
        }
    }
}
