/*
 * Routes each GuideCommand to the view state, waypoint, navigation or chest helpers, then
 * recomputes the route from the player's position and raises ViewChanged. Only ToggleOverlay works
 * without a session; every other command is dropped while no session is open. Handlers are tried
 * in a fixed order: waypoints, then view, then navigation, then chests. The first handler that
 * claims the command ends the search.
 */
using System;

namespace DungeonGuide
{
    // Applies user intent in one place while delegating domain work to focused collaborators.
    internal sealed class CommandDispatcher
    {
        private readonly GuideRuntime _runtime;
        private readonly MapViewState _view;
        private readonly NavigationCoordinator _navigator;
        private readonly ChestActions _chests;
        private readonly WaypointActions _waypoints;
        private readonly GuideSettings _settings;
        private readonly UserNotice _notice;
        private readonly FloorNavigationPolicy _floorPolicy;
        private readonly GuideText _text;

        public event Action ViewChanged;

        /// <summary>
        /// Raised only by the Follow command, after the view has returned to following the player.
        /// </summary>
        public event Action FitRequested;

        public CommandDispatcher(GuideRuntime runtime, MapViewState view, NavigationCoordinator navigator,
            ChestActions chests, WaypointActions waypoints, GuideSettings settings, UserNotice notice,
            FloorNavigationPolicy floorPolicy, GuideText text)
        {
            _text = text;
            _runtime = runtime;
            _view = view;
            _navigator = navigator;
            _chests = chests;
            _waypoints = waypoints;
            _settings = settings;
            _notice = notice;
            _floorPolicy = floorPolicy;
        }

        public void Execute(GuideCommand command)
        {
            // The overlay toggle runs before the session check, so it works outside a dungeon and
            // skips the route recalculation and ViewChanged below.
            if (command == GuideCommand.ToggleOverlay)
            {
                _view.Overlay = !_view.Overlay;
                return;
            }
            DungeonSession session = _runtime.Session;
            if (session == null) return;
            ApplyCommand(command, session);
            // Recalculation follows every session command, including ones that changed nothing,
            // but only once geometry is scanned and a local player exists.
            if (session.Scan != null && Player.m_localPlayer)
                _navigator.Recalculate(session, Player.m_localPlayer.transform.position);
            ViewChanged?.Invoke();
        }

        /// <summary>
        /// Asks the floor policy for the floor one step away from the player's height in the
        /// direction of delta. An index outside Floors means there is no target: with 3 floors,
        /// anything below 0 or above 2 is rejected. The notice says the route is still being
        /// prepared only while partial geometry is being scanned.
        /// </summary>
        private void NavigateFloor(DungeonSession session, int delta)
        {
            int index = _floorPolicy.Next(session.Layout, Player.m_localPlayer.transform.position.y, delta);
            if (index < 0 || index >= session.Floors.Count)
            {
                _notice.Show(session.HasPartialGeometry && session.Scanning ? _text.PreparingRoute : _text.NoAdjacentFloor);
                return;
            }
            // The map goes back to following the player before navigation is pointed at the chosen
            // floor, passing its stored value from Floors.
            _view.Follow();
            _navigator.Floor(index, session.Floors[index], delta);
        }

        private void ApplyCommand(GuideCommand command, DungeonSession session)
        {
            // Waypoint actions get the first chance and report whether they consumed the command.
            // ApplyChestCommand returns nothing, so an unknown command falls through with no
            // effect.
            if (_waypoints.TryExecute(command, session)) return;
            if (ApplyViewCommand(command, session) || ApplyNavigationCommand(command, session)) return;
            ApplyChestCommand(command, session);
        }

        private bool ApplyViewCommand(GuideCommand command, DungeonSession session)
        {
            switch (command)
            {
                case GuideCommand.ToggleWorld: _view.Dungeon = !_view.Dungeon; return true;
                case GuideCommand.ToggleOverview: _view.Overview = !_view.Overview; return true;
                case GuideCommand.ToggleReveal:
                    _view.RevealAll = !_view.RevealAll;
                    // Of the view commands, only this toggle calls SaveView here.
                    _settings.SaveView(_view);
                    return true;
                case GuideCommand.FloorUp:
                    // Picking a floor by hand leaves overview mode; ChangeFloor is given the floor
                    // count along with the step.
                    _view.Overview = false; _view.ChangeFloor(1, session.Floors.Count); return true;
                case GuideCommand.FloorDown:
                    _view.Overview = false; _view.ChangeFloor(-1, session.Floors.Count); return true;
                case GuideCommand.Follow:
                    _view.Overview = false; _view.Follow(); FitRequested?.Invoke(); return true;
                default: return false;
            }
        }

        private bool ApplyNavigationCommand(GuideCommand command, DungeonSession session)
        {
            switch (command)
            {
                case GuideCommand.NavigateUp: NavigateFloor(session, 1); return true;
                case GuideCommand.NavigateDown: NavigateFloor(session, -1); return true;
                case GuideCommand.Explore: _navigator.Explore(); return true;
                case GuideCommand.Entrance: _navigator.Entrance(); return true;
                case GuideCommand.Stop: _navigator.Stop(); return true;
                default: return false;
            }
        }

        private void ApplyChestCommand(GuideCommand command, DungeonSession session)
        {
            switch (command)
            {
                case GuideCommand.MarkChest: _chests.Mark(session); break;
                // The callback compares the runtime's current session with this one, so a rename
                // answered after leaving or switching dungeons is discarded.
                case GuideCommand.NameChest: _chests.Name(session, () => _runtime.Session == session); break;
                case GuideCommand.CollectChest: CollectChest(session); break;
                case GuideCommand.NextChest: SelectNextChest(session); break;
            }
        }

        private void CollectChest(DungeonSession session)
        {
            ChestRecord chest = _chests.Collect(session);
            // Navigation stops only when the collected chest is the one currently being routed to.
            if (chest != null && _navigator.Chest == chest) _navigator.Stop();
        }

        private void SelectNextChest(DungeonSession session)
        {
            // The registry is refreshed from the scene first, so newly loaded chests become
            // candidates.
            _chests.Observe(session);
            var targets = session.Chests.Targets();
            if (targets.Count == 0)
            {
                _notice.Show(_text.NoKnownChest);
                return;
            }
            // FindIndex yields -1 when the navigated chest is not in the list, so (−1+1) % Count
            // picks index 0. With 3 targets and the current chest at index 2, (2+1) % 3 wraps back
            // to index 0.
            int current = targets.FindIndex(chest => chest == _navigator.Chest);
            _navigator.ToChest(targets[(current + 1) % targets.Count]);
        }
    }
}
