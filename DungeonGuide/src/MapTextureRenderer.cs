/*
 * Builds per-floor map images for the active dungeon session and publishes one at a time, with
 * markers drawn over it. Each Tick resets everything when the session object changes and pushes
 * the reveal mode to cached floors. It then starts the frame budget and rebuilds the preload order
 * when the physical floor, the selected floor or the floor count changes. Next it advances the
 * front floor and background prefetch within that budget, and finally trims the cache to the
 * wanted floors plus the published one. A surface is published only once Ready, so Texture,
 * Published and DisplayedFloor keep showing the previous floor until the new one is finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DungeonGuide
{
    internal sealed class MapTextureRenderer : IDisposable
    {
        /// <summary>
        /// Texture side in pixels; UV divides raster coordinates by it, so it must match the size
        /// given to each CachedFloorSurface.
        /// </summary>
        private const int Size = 768;
        /// <summary>
        /// Part of the frame budget given to background floors before the front floor is ticked,
        /// used only when the front floor is already ready.
        /// </summary>
        private const double PrefetchShare = 0.35;
        /// <summary>
        /// IsFloorReady bound once in the constructor and reused for every TrySelect call.
        /// </summary>
        private readonly Func<int, bool> _isReady;
        private readonly MapExtentFitter _extentFitter;
        private readonly FloorResourceCache<CachedFloorSurface> _floors =
            new FloorResourceCache<CachedFloorSurface>();
        /// <summary>
        /// Floors in preload order; entry 0 is the front floor that is advanced and published, and
        /// the whole list is what Retain keeps.
        /// </summary>
        private readonly List<int> _wanted = new List<int>();
        private readonly FloorPrefetchScheduler _prefetch = new FloorPrefetchScheduler();
        private readonly MapMarkerRenderer _markers = new MapMarkerRenderer();
        private readonly FrameWorkBudget _budget = new FrameWorkBudget(8192, 1);
        /// <summary>
        /// These two fields hold the CurrentFloor and SelectedFloor the order was built from; -1
        /// forces a rebuild on the next Tick.
        /// </summary>
        private int _physicalFloor = -1;
        private int _selectedFloor = -1;
        private int _requestedFloor = -1;
        /// <summary>
        /// Graph, time and warmth of the latest floor request; they feed only the publication log.
        /// </summary>
        private NavGraph _requestedGraph;
        private float _requestedAt;
        private bool _requestedWarm;
        /// <summary>
        /// Leading entries of _wanted that Fill marks as priority, passed on to the prefetch
        /// scheduler.
        /// </summary>
        private int _priorityCount;
        private CachedFloorSurface _published;
        private DungeonSession _session;
        private bool _reveal;
        private bool _hasPublishedImage;
        private float _firstStarted;

        public MapTextureRenderer(MapExtentFitter extentFitter)
        {
            _extentFitter = extentFitter;
            _isReady = IsFloorReady;
        }

        public Texture2D Texture => _published?.Texture;
        public Texture2D Markers => _markers.Texture;
        public FloorPlanRaster Published => _published?.Raster;
        public int DisplayedFloor => _published?.Floor ?? -1;
        public float DisplayedHeight => _published?.Height ?? float.NaN;
        public float Span => Published?.Span ?? 1f;

        /// <summary>
        /// Falls back to the map centre when nothing is published; for example, raster X of 384
        /// gives u = 0.5.
        /// </summary>
        public Vector2 UV(Point p) => Published != null
            ? new Vector2(Published.X(p.x) / Size, Published.Y(p.z) / Size)
            : new Vector2(0.5f, 0.5f);

        public Rect FitFloor(DungeonSession session, int floor)
        {
            // The fit span is the larger horizontal extent of the area bounds plus 3, at least 1:
            // bounds of 20 by 30 give 33. The square Rect uses viewport.Size for both sides.
            var viewport = _extentFitter.Fit(session.Scan.Graph, floor,
                UnityPoints.P(session.Area.Bounds.center),
                Mathf.Max(1f, Mathf.Max(session.Area.Bounds.size.x, session.Area.Bounds.size.z) + 3f));
            return new Rect(viewport.X, viewport.Y, viewport.Size, viewport.Size);
        }

        public void Tick(DungeonSession session, MapViewState view)
        {
            // Runs before the Scan check, so a new session resets the cache even before its scan
            // exists.
            EnsureSession(session);
            if (session?.Scan == null)
            {
                return;
            }

            SetMode(view.RevealAll);
            _budget.BeginFrame();
            TrackFloorRequest(session, view.SelectedFloor);
            UpdatePreloadOrder(session, view);
            AdvanceFloors(session);
            // Retain runs after publishing, so the published surface survives even when it has
            // left _wanted.
            _floors.Retain(session.Scan.Graph, _wanted, _published);
        }

        private void EnsureSession(DungeonSession session)
        {
            // A null session resets nothing; state stays until a different session arrives or
            // ClearWorld is called.
            if (session != null && !ReferenceEquals(_session, session))
            {
                Reset();
                _session = session;
                _firstStarted = Time.realtimeSinceStartup;
            }
        }

        private void SetMode(bool reveal)
        {
            if (_reveal == reveal)
            {
                return;
            }

            // Existing surfaces switch mode in place; markers are cleared so they redraw under the
            // new mode.
            foreach (var floor in _floors.Resources)
            {
                floor.SetMode(reveal);
            }

            _reveal = reveal;
            _markers.Clear();
        }

        private void TrackFloorRequest(DungeonSession session, int floor)
        {
            // Only a new graph or floor restarts the wait timer; _requestedWarm records whether
            // that floor was already ready when requested.
            if (!ReferenceEquals(_requestedGraph, session.Scan.Graph) || _requestedFloor != floor)
            {
                _requestedGraph = session.Scan.Graph;
                _requestedFloor = floor;
                _requestedAt = Time.realtimeSinceStartup;
                _requestedWarm = IsFloorReady(floor);
            }
        }

        private void UpdatePreloadOrder(DungeonSession session, MapViewState view)
        {
            if (_physicalFloor != view.CurrentFloor
                || _selectedFloor != view.SelectedFloor
                || _wanted.Count != session.Floors.Count)
            {
                // Rebuilding the order also resets the prefetch scheduler so it walks the new list
                // from the start.
                _priorityCount = FloorPreloadPolicy.Fill(
                    _wanted, view.CurrentFloor, view.SelectedFloor, session.Floors.Count);
                _physicalFloor = view.CurrentFloor;
                _selectedFloor = view.SelectedFloor;
                _prefetch.Reset();
            }
        }

        private CachedFloorSurface GetFloor(DungeonSession session, int floor)
        {
            // Surfaces are keyed by graph and floor and created lazily on first request.
            if (!_floors.TryGet(session.Scan.Graph, floor, out var cached))
            {
                cached = new CachedFloorSurface(session, floor, Size);
                _floors.Add(session.Scan.Graph, floor, cached);
            }

            return cached;
        }

        private void AdvanceFloors(DungeonSession session)
        {
            if (_wanted.Count == 0)
            {
                return;
            }

            // Publishing before and after the tick catches both a surface finished earlier by
            // background work and one finished this frame. Background floors get the 35% slice
            // first only when the front floor needs no work, then another chance on the full
            // budget.
            var cached = GetFloor(session, _wanted[0]);
            PublishIfReady(cached, session.NavigationReady);
            if (cached.Ready)
            {
                AdvanceBackground(session, cached, _budget.CreateSlice(PrefetchShare));
            }

            cached.Tick(session, _reveal, _budget);
            PublishIfReady(cached, session.NavigationReady);
            AdvanceBackground(session, cached, _budget);
        }

        private void PublishIfReady(CachedFloorSurface selected, bool navigationReady)
        {
            // A surface already published is skipped, so the publication log fires once per
            // switch.
            if (!selected.Ready || ReferenceEquals(selected, _published))
            {
                return;
            }

            _published = selected;
            LogFloorPublication(selected);
            if (!_hasPublishedImage)
            {
                _hasPublishedImage = true;
                LogFirstImage(navigationReady);
            }
        }

        private void AdvanceBackground(DungeonSession session, CachedFloorSurface selected, FrameWorkBudget budget)
        {
            // At most one background floor is ticked per call.
            if (_prefetch.TrySelect(_wanted, _priorityCount, selected.Ready, _isReady, budget, out var floor))
            {
                GetFloor(session, floor).Tick(session, _reveal, budget);
            }
        }

        private bool IsFloorReady(int floor) =>
            _floors.TryGet(_session.Scan.Graph, floor, out var cached) && cached.Ready;

        private void LogFirstImage(bool navigationReady) =>
            Debug.Log("DungeonGuide first floor image: elapsedSeconds="
                + (Time.realtimeSinceStartup - _firstStarted).ToString("F3", CultureInfo.InvariantCulture)
                + ", navigationReady=" + navigationReady);

        private void LogFloorPublication(CachedFloorSurface selected) =>
            Debug.Log("DungeonGuide floor image published: floor=" + selected.Floor
                + ", preloaded=" + _requestedWarm + ", waitMilliseconds="
                + ((Time.realtimeSinceStartup - _requestedAt) * 1000f)
                    .ToString("F1", CultureInfo.InvariantCulture));

        /// <summary>
        /// Reveal mode shows every position; otherwise the published surface's fog decides.
        /// </summary>
        public bool IsVisible(Point position) =>
            Published != null && (_reveal || _published.Fog.Visible(position));

        public void Render(DungeonSession session, MapViewState view,
            NavigationCoordinator navigator, Player player)
        {
            // Markers are drawn only when the published raster belongs to this session and its
            // current scan graph.
            if (Published != null && ReferenceEquals(_session, session)
                && ReferenceEquals(Published.Graph, session.Scan.Graph))
            {
                _markers.Render(session, view, navigator, player, Published, _published.Fog, _reveal);
            }
        }

        public void ClearWorld() => Reset();

        /// <summary>
        /// Returns every field to its start state; the -1 sentinels and the empty _wanted make the
        /// next Tick rebuild the order.
        /// </summary>
        private void Reset()
        {
            _floors.Dispose();
            _published = null;
            _session = null;
            _wanted.Clear();
            _physicalFloor = _selectedFloor = -1;
            _requestedGraph = null;
            _requestedFloor = -1;
            _requestedWarm = false;
            _priorityCount = 0;
            _prefetch.Reset();
            _hasPublishedImage = false;
            _reveal = false;
            _markers.Clear();
        }

        public void Dispose()
        {
            Reset();
            // Markers are disposed only here; Reset just clears them for reuse.
            _markers.Dispose();
        }
    }
}
