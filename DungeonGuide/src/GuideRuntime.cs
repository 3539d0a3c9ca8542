/*
 * Tracks which dungeon the local player is in and owns the current session. Each Tick advances
 * cached-geometry work and closes the session when the player or world is gone or the position no
 * longer allows keeping it. It then detects the area on a timer and updates room visits,
 * equipment, door changes, delayed rescans, movement and periodic saves. Entering an area either
 * resumes a remembered session or opens a new one and asks for cached geometry, which can lead to
 * a scan through NeedsScan. Geometry and scan events are re-raised so listeners refresh.
 */
using System;
using BepInEx.Logging;
using System.Globalization;
using UnityEngine;

namespace DungeonGuide
{
    // Coordinates long-running worldwide discovery and scanning without letting rendering own dungeon lifecycle policy.
    internal sealed class GuideRuntime : IDisposable
    {
        public DungeonSession Session { get; private set; }
        public event Action Entered;
        public event Action Left;
        public event Action ScanCompleted;
        public event Action WorldChanged;
        private readonly SessionScanController _scans;
        private readonly DungeonLocator _locator;
        private readonly DungeonActivationPolicy _activation;
        private readonly SessionLifecycle _lifecycle;
        private readonly ExplorationRecorder _exploration;
        private readonly TraversalRecorder _traversals;
        private readonly RoomVisitRecorder _rooms = new RoomVisitRecorder();
        private readonly DungeonGeometrySessions _geometry;
        private readonly PassageEquipmentWatch _equipment = new PassageEquipmentWatch();
        private readonly DoorGeometryMonitor _doorGeometry;
        private float _nextDetect;
        /// <summary>
        /// Time at which a delayed rescan starts; positive infinity means none is pending.
        /// </summary>
        private float _geometryRefresh = float.PositiveInfinity;
        /// <summary>
        /// Set by EntranceObserved to shorten the detection interval until a session exists.
        /// </summary>
        private bool _entrancePending;
        private float _nextEquipment;
        private float _nextSave;

        public GuideRuntime(MonoBehaviour host, GuideSettings settings, DungeonLocator locator, DungeonActivationPolicy activation,
                            GeometryScanner scanner, FloorDetector floors, SessionLifecycle lifecycle,
                            ExplorationRecorder exploration, TraversalRecorder traversals,
                            ManualLogSource log, UserNotice notice,
                            DungeonGeometrySessions geometry)
        {
            _locator = locator;
            _activation = activation;
            _lifecycle = lifecycle;
            _exploration = exploration;
            _traversals = traversals;
            _geometry = geometry;
            _doorGeometry = new DoorGeometryMonitor(GeometryChanged);
            // Restores and permission changes are forwarded as ScanCompleted, so listeners refresh
            // as they would after a scan.
            _geometry.Restored += () => ScanCompleted?.Invoke();
            _geometry.PermissionsChanged += () => ScanCompleted?.Invoke();
            _geometry.WorldChanged += () => WorldChanged?.Invoke();
            _geometry.NeedsScan += ScanMissing;
            // The scan controller reads the current session through a callback and stores prepared
            // geometry through StorePrepared.
            _scans = new SessionScanController(host, settings, scanner, floors, log, () => Session,
                _geometry.StorePrepared);
            _scans.ScanCompleted += GeometryPublished;
            _scans.FullScanStarted += BeginFullScan;
        }

        private string World
        {
            // Null when GameWorld.Id is null, which Tick treats like a missing player and closes
            // the session.
            get { return GameWorld.Id?.ToString(CultureInfo.InvariantCulture); }
        }

        public void Tick()
        {
            Player player = Player.m_localPlayer;
            string world = World;
            // Geometry ticks even without a player, so world switches and pending restores are
            // still handled.
            _geometry.Tick(Session, world);
            if (!player || world == null)
            {
                Close();
                return;
            }
            // Nothing further runs while the player is outdoors with no session.
            if (!RetainSession(player.transform.position)) return;
            DetectIfDue();
            if (Session == null) return;
            _rooms.Track(Session, player.transform.position);
            RefreshEquipmentIfDue(player);
            _doorGeometry.Tick(Time.unscaledTime);
            RefreshGeometryIfDue();
            TrackMovement(player);
            SaveIfDue();
        }

        private void Detect()
        {
            Player player = Player.m_localPlayer;
            if (!player) return;
            DungeonArea area = _locator.Locate(player.transform.position);
            if (area == null)
            {
                // Outside any located area, only a manual session that the activation policy still
                // allows at this position survives.
                if (Session != null && (!Session.Area.IsManual || !CanRetainSession(player.transform.position))) Close();
                return;
            }
            ActivateArea(area, player);
        }

        private bool CanRetainSession(Vector3 position)
        {
            return _activation.CanRetainSession(Session.Area.IsManual,
                Session.Area.Bounds.Contains(position), Character.InInterior(position), false);
        }

        public void DoorChanged()
        {
            if (Session != null) _geometry.RefreshPermissions(Session);
        }

        public void DoorObserved(Door door)
        {
            if (Session == null || !door || !Session.Area.Bounds.Contains(door.transform.position)) return;
            DoorChanged();
            _doorGeometry.Observe(door, Time.unscaledTime);
        }

        /// <summary>
        /// Blocks cache writes from the current scan, invalidates the cached geometry as a mutation
        /// and schedules a rescan one second later. A repeated call pushes that time back again.
        /// </summary>
        public void GeometryChanged()
        {
            if (Session == null) return;
            _scans.InvalidateCacheWrite();
            _geometry.Invalidate(Session, true);
            _geometryRefresh = Time.unscaledTime + 1f;
        }

        private void StartScan()
        {
            if (Session == null || Session.Scanning) return;
            // A changed cache key reopens geometry through memory or disk instead of scanning.
            // Otherwise the cache entry is invalidated, unless a rescan is already pending, and a
            // scan starts.
            if (_geometry.RefreshArea(Session, Session.Area)) _geometry.Open(Session);
            else
            {
                if (!Session.GeometryNeedsScan) _geometry.Invalidate(Session);
                _scans.Start(Session);
            }
        }
        private void BeginFullScan()
        {
            // When a full scan begins, the area is rebound and any pending delayed rescan is
            // dropped.
            _geometry.RefreshArea(Session, Session.Area);
            _geometryRefresh = float.PositiveInfinity;
        }

        private void ScanMissing(DungeonSession session)
        {
            if (Session == session) StartScan();
        }

        private void GeometryPublished()
        {
            // If a delayed rescan was still pending when complete geometry was published, the
            // session stays flagged for a rescan.
            if (!Session.HasPartialGeometry && !float.IsPositiveInfinity(_geometryRefresh)) Session.GeometryNeedsScan = true;
            _geometry.Published(Session);
            ScanCompleted?.Invoke();
        }

        private void Close()
        {
            if (Session == null) return;
            // The session is saved before scans stop and before geometry sessions remember it.
            // Session is cleared before recorders reset and Left is raised.
            _scans.CancelAnalysis();
            _lifecycle.Save(Session);
            _scans.Stop();
            Session.Scanning = false;
            _geometry.Leave(Session);
            Session = null;
            _traversals.Reset();
            _rooms.Reset();
            _equipment.Reset();
            _exploration.Reset();
            _doorGeometry.Reset();
            _geometryRefresh = float.PositiveInfinity;
            Left?.Invoke();
        }

        public void Dispose()
        {
            Close();
            _geometry.Dispose();
        }

        private bool RetainSession(Vector3 position)
        {
            bool indoors = Character.InInterior(position);
            // A session from another world, or one the policy no longer allows here, is closed.
            // The result is true when indoors or when a session survives.
            if (Session != null && (Session.Data.world != World || !CanRetainSession(position))) Close();
            return indoors || Session != null;
        }

        public void EntranceObserved()
        {
            _entrancePending = true;
            _nextDetect = 0;
        }

        private void DetectIfDue()
        {
            if (Time.unscaledTime < _nextDetect) return;
            // Detection runs every 3 seconds, or every 0.25 seconds while an entrance sighting is
            // pending; the flag clears once a session exists.
            _nextDetect = Time.unscaledTime + (_entrancePending ? 0.25f : 3f);
            Detect();
            if (Session != null) _entrancePending = false;
        }

        private void RefreshGeometryIfDue()
        {
            if (Time.unscaledTime < _geometryRefresh) return;
            // While a scan is running, the rescan is retried every half second instead of starting
            // a second scan.
            if (Session.Scanning)
            {
                _geometryRefresh = Time.unscaledTime + 0.5f;
                return;
            }
            _geometryRefresh = float.PositiveInfinity;
            StartScan();
        }
        private void TrackMovement(Player player)
        {
            if (Session.Scan == null) return;
            _traversals.Tick(Session, player);
            _exploration.Track(Session.Scan, Session.Exploration, player.transform.position,
                player.GetEyePoint(), Session.Floors.Count == 0 ? -1
                    : FloorDetector.Nearest(Session.Floors, player.transform.position.y));
        }

        private void SaveIfDue()
        {
            if (Time.unscaledTime >= _nextSave)
            {
                // Saves at most every 15 seconds; since _nextSave starts at zero, the first Tick
                // with a session saves at once.
                _nextSave = Time.unscaledTime + 15f;
                _lifecycle.Save(Session);
            }
        }
        private void RefreshEquipmentIfDue(Player player)
        {
            if (Time.unscaledTime < _nextEquipment) return;
            _nextEquipment = Time.unscaledTime + 1f;
            // Equipment is checked once per second, and a change is handled like a door change,
            // restarting passage validation.
            if (_equipment.Changed(player)) DoorChanged();
        }

        private void ActivateArea(DungeonArea area, Player player)
        {
            // Re-entering the same area only rebinds it. If its cache key changed, running scans
            // stop and geometry is reopened.
            if (Session?.Area.Id == area.Id)
            {
                if (_geometry.RefreshArea(Session, area))
                {
                    _scans.CancelAnalysis();
                    _scans.Stop();
                    Session.Scanning = false;
                    _geometry.Open(Session);
                }
                return;
            }
            Close();
            // A remembered session is announced and refreshed at once, and reopened only if it
            // still needs a scan. Otherwise the lifecycle opens a session at the player's
            // position, and geometry is restored or scanned.
            Session = _geometry.Resume(area, World);
            if (Session != null)
            {
                Entered?.Invoke();
                ScanCompleted?.Invoke();
                if (Session.GeometryNeedsScan) _geometry.Open(Session);
                return;
            }
            Session = _lifecycle.Open(area, World, UnityPoints.P(player.transform.position));
            Entered?.Invoke();
            _geometry.Open(Session);
        }
    }
}
