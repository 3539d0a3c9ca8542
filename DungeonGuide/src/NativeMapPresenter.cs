/*
 * Drives the dungeon map inside the game's minimap each frame. Tick binds to the current Minimap
 * instance, rebuilding layers, controls and overview when the instance, the controls root or the
 * language changes, then refreshes the controls. Dungeon layers show only when a scan, a displayed
 * floor, floors, the dungeon toggle and a local player are all present. With the large map open it
 * shows either the overview grid or hands input to the viewport controller; otherwise input is
 * suspended. Unbind tears down everything built, and Dispose uses it.
 */
using System;
using UnityEngine;

namespace DungeonGuide
{
    internal sealed class NativeMapPresenter : IDisposable
    {
        private readonly GuideText _text;
        private readonly MapViewState _state;
        private readonly MapTextureRenderer _renderer;
        private readonly Action<GuideCommand> _command;
        private readonly MapTargetSelector _targets;
        private readonly MapViewportController _viewport;
        private NativeMapLayer _small;
        private NativeMapLayer _large;
        private MapControlsView _controls;
        private OverviewGridView _overview;
        private Minimap _boundMap;
        /// <summary>
        /// Language the controls were built in; a change forces a rebind so their text matches.
        /// </summary>
        private bool _controlsCzech;
        public bool DungeonVisible { get; private set; }
        public bool IsLargeOpen => _boundMap && Minimap.IsOpen();
        private readonly DungeonOverviewRenderer _overviewRenderer = new DungeonOverviewRenderer();
        private int _boundFloorCount;
        private readonly FloorNumbering _numbering;
        private float _lastFloorHeight = float.NaN;

        public NativeMapPresenter(MapViewState state, MapTextureRenderer renderer, MapViewportController viewport,
            FloorNumbering numbering, Action<GuideCommand> command, MapTargetSelector targets, GuideText text)
        {
            _text = text;
            _state = state;
            _renderer = renderer;
            _viewport = viewport;
            _numbering = numbering;
            _command = command;
            _targets = targets;
        }

        private void Bind()
        {
            if (_boundMap == Minimap.instance
                && _controls?.Root
                && _controlsCzech == _text.IsCzech)
            {
                return;
            }

            Unbind();
            _boundMap = Minimap.instance;
            if (!_boundMap)
            {
                return;
            }

            var map = new NativeMapBindings(_boundMap);
            var smallImage = map.SmallImage;
            var largeImage = map.LargeImage;
            var largeRoot = map.LargeRoot;
            // The exception leaves _boundMap set but _controls null, so the next Bind tries the
            // whole binding again.
            if (!smallImage || !largeImage || !largeRoot)
            {
                throw new InvalidOperationException(_text.MapPanelsUnavailable);
            }

            var style = GameUiStyle.Read();
            // Both layers show the renderer's textures; Chrome(false) and Chrome(true) pick which
            // map's chrome each layer hides.
            _small = new NativeMapLayer(smallImage, _renderer.Texture, _renderer.Markers, map.Chrome(false));
            _large = new NativeMapLayer(largeImage, _renderer.Texture, _renderer.Markers, map.Chrome(true));
            _controls = new MapControlsView(largeRoot.transform, _numbering, _command, _text, style);
            _overview = new OverviewGridView(largeRoot.transform, style, _text, _numbering, OpenOverviewFloor);
            _controlsCzech = _text.IsCzech;
        }

        public void Center() => _viewport.Center();

        public void Tick(DungeonSession session)
        {
            // Cleared every frame and set true only once the dungeon is actually shown.
            DungeonVisible = false;
            if (!Minimap.instance)
            {
                Unbind();
                return;
            }

            // Without a session no binding happens, but an existing one is kept and refreshed with
            // a null session.
            if (session != null)
            {
                Bind();
            }
            if (_controls == null)
            {
                return;
            }

            _controls.Refresh(session, _state, _renderer.DisplayedFloor, Minimap.IsOpen());
            var show = session?.Scan != null && _renderer.DisplayedFloor >= 0
                                             && session.Floors.Count > 0 && _state.Dungeon
                                             && Player.m_localPlayer;
            DungeonVisible = show;
            if (show)
            {
                ShowDungeon(session);
            }
            else
            {
                HideDungeon();
            }

            var showOverview = show && Minimap.IsOpen() && _state.Overview;
            UpdateOverview(session, showOverview);
            // Viewport input runs only on the open large map without overview or legend;
            // SuspendInput otherwise ends any drag.
            if (show && Minimap.IsOpen() && !showOverview && !_controls.LegendOpen)
            {
                _viewport.Tick(_large, _controls.Root, session, _state, _renderer, _targets);
            }
            else
            {
                _viewport.SuspendInput();
            }
        }

        private void OpenOverviewFloor(int floor)
        {
            // Floors the overview renderer cannot select are ignored; others open and request a
            // refit via Center.
            if (!_overviewRenderer.CanSelect(floor))
            {
                return;
            }

            _state.OpenFloor(floor, _boundFloorCount);
            Center();
        }

        private void UpdateOverview(DungeonSession session, bool visible)
        {
            _overview.SetVisible(visible);
            if (session == null)
            {
                // A null session frees the overview renderer's resources.
                _overviewRenderer.Dispose();
                return;
            }
            if (!visible)
            {
                return;
            }

            // Floor count kept for OpenOverviewFloor, which runs from the overview's callback.
            _boundFloorCount = session.Floors.Count;
            _overviewRenderer.Tick(session, _state.RevealAll);
            _overview.Refresh(session, _overviewRenderer, _controls.Root.rect.height);
        }

        private void Unbind()
        {
            DungeonVisible = false;
            _small?.Dispose();
            _large?.Dispose();
            _small = _large = null;
            _overview?.Dispose();
            _overview = null;
            _overviewRenderer.Dispose();
            _boundFloorCount = 0;
            _controls?.Dispose();
            _controls = null;
            _boundMap = null;
        }

        public void Dispose() => Unbind();

        private void ShowDungeon(DungeonSession session)
        {
            _small.SetSurface(_renderer.Texture);
            _large.SetSurface(_renderer.Texture);
            var player = _renderer.UV(UnityPoints.P(Player.m_localPlayer.transform.position));
            var height = _renderer.DisplayedHeight;
            // Re-centres on the first frame or when the displayed height moves more than 1.2: 10
            // to 11 keeps the view, 10 to 14 refits once the map is open.
            if (float.IsNaN(_lastFloorHeight)
                || Mathf.Abs(_lastFloorHeight - height) > 1.2f)
            {
                _viewport.Center();
            }

            _lastFloorHeight = height;
            _viewport.FollowOpening(() => _renderer.FitFloor(session, _renderer.DisplayedFloor), Minimap.IsOpen());
            // The small map shows about 40 world units around the player: span 200 gives 0.2, span
            // 20 gives 2 clamped to 1.
            var size = Mathf.Clamp(40f / Mathf.Max(1f, _renderer.Span), 0.12f, 1f);
            _small.Show(true, new Rect(player.x - size / 2f, player.y - size / 2f, size, size));
            _large.Show(true, _viewport.Viewport);
        }

        private void HideDungeon()
        {
            // Hiding passes the large layer its current viewport, so the view is unchanged when it
            // shows again.
            _small.Show(false, new Rect(0, 0, 1, 1));
            _large.Show(false, _viewport.Viewport);
        }
    }
}
