/*
 * Builds one floor's map image in two stages, both driven by per-frame Tick calls. The floor-plan
 * raster is produced first under the shared frame budget. Only once that raster is ready is a
 * surface renderer created from it to paint terrain and fog. Every stage asks the budget for work,
 * so an exhausted frame just defers the remaining work to later ticks. Readiness is logged once
 * per instance. InvalidateSurface drops the painted surface but keeps the cached plan, so the next
 * Tick rebuilds the image from it.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// A lazily built floor image for one floor of the current dungeon scan.
/// </summary>
internal sealed class CachedFloorSurface : IDisposable
{
    private readonly FloorPlanCache _plan = new();
    private readonly int _size;
    private readonly float _spacing;
    private readonly Point _center;
    private readonly float _span;
    private readonly float _started = Time.realtimeSinceStartup;
    private FloorSurfaceRenderer _surface;
    private bool _reportedReady;

    public CachedFloorSurface(DungeonSession session, int floor, int size)
    {
        Graph = session.Scan.Graph;
        _spacing = session.Scan.Spacing;
        Floor = floor;
        Height = session.Floors[floor];
        _size = size;
        _center = UnityPoints.P(session.Area.Bounds.center);
        // The span is the larger horizontal extent of the area bounds plus a 3-unit margin, never
        // below 1; bounds of 40 by 25 give 43.
        _span = Mathf.Max(1f, Mathf.Max(session.Area.Bounds.size.x,
            session.Area.Bounds.size.z) + 3f);
    }

    public NavGraph Graph { get; }
    public int Floor { get; }
    public float Height { get; }
    public bool Ready => _surface?.Ready == true;
    public FloorPlanRaster Raster => _plan.Ready;
    public Texture2D Texture => _surface?.Texture;
    public FloorFogMask Fog => _surface?.Fog;

    public void Tick(DungeonSession session, bool reveal, FrameWorkBudget budget)
    {
        // Ignore ticks from a session whose scan graph has been replaced.
        if (session.Scan?.Graph != Graph)
            return;

        _plan.Tick(Graph, Floor, _spacing, _size, _center, _span, budget);
        EnsureSurface(budget);
        _surface?.Tick(session.Exploration, session.VisitedRoomCoverage, reveal, budget);
        ReportReadiness();
    }

    private void ReportReadiness()
    {
        if (_reportedReady || !Ready)
            return;
        _reportedReady = true;
        UnityEngine.Debug.Log("DungeonGuide floor image cached: floor=" + Floor +
            ", height=" + Height + ", elapsedSeconds=" +
            (Time.realtimeSinceStartup - _started).ToString("F3", CultureInfo.InvariantCulture));
    }

    private void EnsureSurface(FrameWorkBudget budget)
    {
        // Creating the renderer costs one budget unit and waits for a ready raster; if either is
        // missing, creation is retried on a later tick.
        if (_surface == null && _plan.Ready != null && budget.TryStartWork())
            _surface = new FloorSurfaceRenderer(_plan.Ready);
    }

    public void SetMode(bool reveal) => _surface?.SetMode(reveal);

    public void Dispose()
    {
        _plan.Dispose();
        InvalidateSurface();
    }

    public void InvalidateSurface()
    {
        _surface?.Dispose();
        _surface = null;
    }
}
