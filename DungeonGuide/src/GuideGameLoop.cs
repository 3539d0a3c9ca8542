/*
 * Drives the guide once per frame. Tick advances the runtime, routes input, tracks the player's
 * floor and ticks the texture, then throttles chest sweeps and route updates and renders the map.
 * LateTick updates the native map and overlay, and Draw paints the HUD. Runtime events reset view
 * and navigation on entry, remap floors after each scan and stop navigation on leaving. After
 * Dispose, every entry point does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide
{
    // Orders detection, scanning, input, route recalculation, and presentation while leaving game callbacks thin.
    internal sealed class GuideGameLoop : IDisposable
    {
        private readonly GuideRuntime _runtime;
        private readonly MapViewState _view;
        private readonly InputRouter _input;
        private readonly ChestActions _chests;
        private readonly NavigationCoordinator _navigator;
        private readonly MapTextureRenderer _texture;
        private readonly NativeMapPresenter _maps;
        private readonly OverlayPresenter _overlay;
        private readonly NavigationHud _hud;
        private readonly DynamicRouteValidator _validator;
        /// <summary>
        /// Unscaled time before which chest sweeps and route updates are skipped; zero makes the
        /// next one run immediately.
        /// </summary>
        private float _nextObserve;
        private float _nextRoute;
        private bool _disposed;
        /// <summary>
        /// Text from the route validator, refreshed with each route update and null while
        /// navigation is not ready.
        /// </summary>
        private string _blockedHint;
        /// <summary>
        /// Floor list from the previous scan, kept so the view can map its selected floor onto the
        /// new list.
        /// </summary>
        private IReadOnlyList<float> _knownFloors = Array.Empty<float>();

        public GuideGameLoop(GuideRuntime runtime, MapViewState view, InputRouter input, ChestActions chests,
            NavigationCoordinator navigator, MapTextureRenderer texture, NativeMapPresenter maps,
            OverlayPresenter overlay, NavigationHud hud, DynamicRouteValidator validator)
        {
            _runtime = runtime;
            _view = view;
            _input = input;
            _chests = chests;
            _navigator = navigator;
            _texture = texture;
            _maps = maps;
            _overlay = overlay;
            _hud = hud;
            _validator = validator;
            // These subscriptions are removed again in Dispose.
            runtime.Entered += Enter;
            runtime.Left += navigator.Stop;
            runtime.ScanCompleted += Scanned;
            runtime.WorldChanged += texture.ClearWorld;
        }

        private void Enter()
        {
            _knownFloors = Array.Empty<float>();
            _view.Enter();
            _navigator.Stop();
            _maps.Center();
            // Zeroing both timers makes the next Tick sweep chests and recalculate the route at
            // once.
            _nextObserve = _nextRoute = 0;
        }

        private void Scanned()
        {
            var floors = _runtime.Session.Floors;
            // The remap runs before _knownFloors is replaced, because it needs the old list.
            _view.RemapFloors(_knownFloors, floors);
            _knownFloors = floors;
            _navigator.InvalidateRoute();
            _nextObserve = _nextRoute = 0;
        }

        public void RefreshView()
        {
            // Forces a route update on the next Tick.
            _nextRoute = 0;
        }

        public void Tick()
        {
            if (_disposed) return;
            _runtime.Tick();
            // Input receives a flag that is true only while dungeon view is on and either the
            // large map or the overlay is showing.
            _input.Tick(_view.Dungeon && (_maps.IsLargeOpen || _view.Overlay));
            DungeonSession session = _runtime.Session;
            Player player = Player.m_localPlayer;
            TrackPhysicalFloor(session, player);
            _texture.Tick(session, _view);
            // Chest, route and map work need scanned geometry and a local player; floor tracking
            // and the texture tick above run regardless.
            if (session == null || !player || session.Scan == null) return;
            ObserveChests(session);
            UpdateRoute(session, player);
            _navigator.AdvanceFallback(session, player);
            RenderMap(session, player);
        }

        private void TrackPhysicalFloor(DungeonSession session, Player player)
        {
            if (session?.Scan != null && player)
                _view.Track(session.Floors, player.transform.position.y);
        }

        public void LateTick()
        {
            if (_disposed) return;
            _maps.Tick(_runtime.Session);
            _overlay.Tick(_runtime.Session, _view);
        }

        public void Draw()
        {
            if (!_disposed) _hud.Draw(_runtime.Session, _view, _navigator, _blockedHint);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _navigator.Stop();
            // The runtime is disposed while the handlers are still attached, so the Left raised
            // when it closes its session still reaches navigation.
            _runtime.Dispose();
            _runtime.Entered -= Enter;
            _runtime.Left -= _navigator.Stop;
            _runtime.ScanCompleted -= Scanned;
            _runtime.WorldChanged -= _texture.ClearWorld;
            _maps.Dispose();
            _overlay.Dispose();
            _texture.Dispose();
        }

        private void ObserveChests(DungeonSession session)
        {
            if (Time.unscaledTime < _nextObserve) return;
            // Chest sweeps run at most every 3 seconds and route updates at most every second,
            // both in unscaled time.
            _nextObserve = Time.unscaledTime + 3f;
            _chests.Observe(session);
        }

        private void UpdateRoute(DungeonSession session, Player player)
        {
            if (Time.unscaledTime < _nextRoute) return;
            _nextRoute = Time.unscaledTime + 1f;
            _blockedHint = session.NavigationReady ? _validator.Inspect(session, _navigator, player) : null;
            _navigator.Recalculate(session, player.transform.position);
        }
        private void RenderMap(DungeonSession session, Player player)
        {
            if (_view.Dungeon) _texture.Render(session, _view, _navigator, player);
        }
    }
}
