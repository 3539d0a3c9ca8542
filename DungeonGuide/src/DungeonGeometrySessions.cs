/*
 * Decides where a session's scanned geometry comes from and where it goes. It uses a small
 * in-memory cache of sessions per geometry key, a disk repository read through a restore helper,
 * and background captures and invalidations on a shared worker. Resume and Open try memory first
 * and fall back to disk, while Published and StorePrepared write results back and Invalidate and
 * RefreshArea drop stale entries. Tick must run regularly so world switches, finished restores,
 * completed invalidations, validation and capture all advance. Outcomes reach the runtime through
 * the Restored, NeedsScan, PermissionsChanged and WorldChanged events.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace DungeonGuide
{
    // Coordinates memory, restore, capture, and invalidation without making cache lifetime a typical scan controller concern.
    internal sealed class DungeonGeometrySessions : IDisposable
    {
        /// <summary>
        /// Raised when geometry has been copied from memory or restored from disk into a session.
        /// </summary>
        public event Action Restored;

        /// <summary>
        /// Raised when no usable cached geometry exists, or when a restored session is still
        /// flagged as needing a scan.
        /// </summary>
        public event Action<DungeonSession> NeedsScan;

        public event Action PermissionsChanged;

        public event Action WorldChanged;

        private readonly GuideSettings _settings;
        private readonly ManualLogSource _log;
        private readonly DungeonSessionCache _memory = new DungeonSessionCache();
        private readonly GeometryCacheRepository _repository;
        private readonly GeometryCacheWorker _worker = new GeometryCacheWorker();
        private readonly GeometryCacheRestore _restore;
        private readonly GeometryCacheCapture _capture;
        private readonly RestoredPassageValidation _validation;
        /// <summary>
        /// Invalidation tasks still being tracked; ObserveInvalidations logs and drops finished
        /// ones, and Dispose attaches fault observers to any left.
        /// </summary>
        private readonly List<Task<bool>> _invalidations = new List<Task<bool>>();
        /// <summary>
        /// The world id the memory cache belongs to; any different id clears it in SelectWorld.
        /// </summary>
        private string _world;

        public DungeonGeometrySessions(GuideSettings settings, GeometryCacheRepository repository, ManualLogSource log, RestoredPassageValidation validation)
        {
            _settings = settings;
            _repository = repository;
            _log = log;
            _validation = validation;
            _restore = new GeometryCacheRestore(repository, _worker);
            _capture = new GeometryCacheCapture(repository, _worker, log);
        }

        /// <summary>
        /// Returns the remembered session for this area's key, or null when memory has none.
        /// SelectWorld runs first, so a changed world empties memory and the lookup returns null.
        /// </summary>
        public DungeonSession Resume(DungeonArea area, string world)
        {
            SelectWorld(world);
            string key = GeometryCacheKey.Create(area, world, _settings);
            DungeonSession cached = _memory.Find(key);
            if (cached == null) return null;
            // When the new area confirms an entrance the cached session lacked or had elsewhere,
            // the rebound geometry is queued for capture to disk under the key.
            if (BindArea(cached, area) && cached.Scan != null)
                _capture.Enqueue(key, CachedGeometryBinding.Capture(cached));
            _validation.Begin(cached);
            _log.LogInfo("Dungeon geometry reused from memory: " + area.Id);
            return cached;
        }

        /// <summary>
        /// Copies a previously observed entrance onto an area that has none, then replaces the
        /// session's area. Returns true only when the area has an observed entrance and the session
        /// had none, or had one more than 0.01 away. Example: if the cached entrance was observed
        /// and the new area's was not, it is copied, the distance is 0, and the result is false.
        /// </summary>
        private static bool BindArea(DungeonSession session, DungeonArea area)
        {
            if (!area.ObservedEntrance && session.Area.ObservedEntrance)
            {
                area.Entrance = session.Area.Entrance;
                area.ObservedEntrance = true;
            }
            bool confirmed = area.ObservedEntrance && (!session.Area.ObservedEntrance
                || Point.Distance(area.Entrance.Value, session.Area.Entrance.Value) > 0.01f);
            session.Area = area;
            return confirmed;
        }

        public bool RefreshArea(DungeonSession session, DungeonArea area)
        {
            string key = GeometryCacheKey.Create(area, session.Data.world, _settings);
            // Keys are compared before rebinding, because the new key is built from the incoming
            // area.
            bool changed = key != session.GeometryCacheKey;
            BindArea(session, area);
            // A different key makes the old memory entry, its queued capture and validation stale.
            // The session is flagged for a fresh scan, with navigation disabled until then.
            if (changed)
            {
                _memory.Remove(session.GeometryCacheKey);
                _capture.Cancel(session.GeometryCacheKey);
                _validation.Cancel();
                session.GeometryCacheKey = key;
                session.GeometryNeedsScan = true;
                session.HasPartialGeometry = true;
                session.NavigationReady = false;
                PermissionsChanged?.Invoke();
            }
            return changed;
        }

        public void RefreshPermissions(DungeonSession session)
        {
            // Validation restarts only for a fully scanned session that is neither scanning nor
            // awaiting a rescan.
            if (session?.Scan == null || session.HasPartialGeometry || session.GeometryNeedsScan || session.Scanning) return;
            _validation.Begin(session);
            PermissionsChanged?.Invoke();
        }

        /// <summary>
        /// Computes the session's key, then copies geometry from a different remembered session
        /// that has a scan. Otherwise it starts an asynchronous disk restore, whose result
        /// CompleteRestore applies on a later Tick.
        /// </summary>
        public void Open(DungeonSession session)
        {
            session.GeometryCacheKey = GeometryCacheKey.Create(session.Area, session.Data.world, _settings);
            DungeonSession cached = _memory.Find(session.GeometryCacheKey);
            if (cached != null && cached != session && cached.Scan != null)
            {
                CachedGeometryBinding.Restore(session, CachedGeometryBinding.Capture(cached), cached.Scan);
                _memory.Remember(session.GeometryCacheKey, session);
                _validation.Begin(session);
                Restored?.Invoke();
                if (session.GeometryNeedsScan) NeedsScan?.Invoke(session);
                return;
            }
            _restore.Begin(session);
        }

        public void Published(DungeonSession session)
        {
            // Only sessions with graph nodes and at least one floor are remembered. Partial
            // geometry is queued for capture, while complete geometry starts validation instead.
            if (session?.Scan == null || session.Scan.Graph.Nodes.Count == 0 || session.Floors.Count == 0) return;
            _memory.Remember(session.GeometryCacheKey, session);
            if (session.HasPartialGeometry)
                _capture.Enqueue(session.GeometryCacheKey, CachedGeometryBinding.Capture(session));
            if (!session.HasPartialGeometry) _validation.Begin(session);
        }

        public Task<bool> StorePrepared(DungeonSession session, byte[] payload, CancellationToken cancellation)
        {
            string key = session.GeometryCacheKey;
            // Any queued capture for the key is cancelled before the prepared payload is saved on
            // the worker; the returned task carries the save's result.
            _capture.Cancel(key);
            return _worker.Enqueue(() => _repository.Save(key, payload, cancellation));
        }

        public void Leave(DungeonSession session)
        {
            _restore.Cancel();
            _validation.Cancel();
            // A session from a world other than the current one is not kept in memory.
            if (session.Scan != null && session.Scan.Graph.Nodes.Count > 0 && session.Data.world == _world)
                _memory.Remember(session.GeometryCacheKey, session);
        }

        public void Invalidate(DungeonSession session, bool mutation = false)
        {
            // A mutation also marks the geometry dirty and bumps its version. In every case the
            // session must rescan, navigation is disabled, and the disk entry is invalidated on
            // the worker.
            if (mutation)
            {
                session.GeometryDirty = true;
                session.GeometryMutationVersion++;
            }
            session.GeometryNeedsScan = true;
            session.NavigationReady = false;
            _validation.Cancel();
            if (session.Scan != null) PermissionsChanged?.Invoke();
            // The key is read now, so the worker task invalidates the entry that was current at
            // this call.
            string key = session.GeometryCacheKey;
            _capture.Cancel(key);
            _invalidations.Add(_worker.Enqueue(() =>
            {
                _repository.Invalidate(key);
                return true;
            }));
        }

        public void Tick(DungeonSession current, string world)
        {
            // The world check runs first, so a world switch cancels any restore and clears memory
            // before a restore result could be applied.
            SelectWorld(world);
            ObserveInvalidations();
            CompleteRestore(current);
            _validation.Tick(current);
            _capture.Tick();
        }

        private void SelectWorld(string world)
        {
            if (_world == world) return;
            _world = world;
            _restore.Cancel();
            _validation.Cancel();
            _memory.Clear();
            WorldChanged?.Invoke();
        }

        private void CompleteRestore(DungeonSession session)
        {
            // Returns until this session's restore has finished. A null geometry or an empty graph
            // is unusable, so a scan is requested instead.
            if (!_restore.TryTake(session, out CachedGeometry geometry, out ScanResult result, out Exception error)) return;
            if (error != null) _log.LogWarning("Cannot restore dungeon geometry; scanning automatically: " + error);
            if (geometry == null || result.Graph.Nodes.Count == 0)
            {
                NeedsScan?.Invoke(session);
                return;
            }
            // Incomplete geometry is applied only when the session has no scan yet, so it never
            // replaces scan data already present.
            if (geometry.Complete || session.Scan == null)
                CachedGeometryBinding.Restore(session, geometry, result);
            _validation.Begin(session);
            _memory.Remember(session.GeometryCacheKey, session);
            _log.LogInfo("Dungeon geometry restored from disk: " + session.Area.Id
                + ", nodes=" + result.Graph.Nodes.Count);
            Restored?.Invoke();
            if (session.GeometryNeedsScan) NeedsScan?.Invoke(session);
        }

        private void ObserveInvalidations()
        {
            // Iterates backwards so RemoveAt does not shift an unvisited entry into the current
            // slot.
            for (int i = _invalidations.Count - 1; i >= 0; i--)
            {
                Task<bool> task = _invalidations[i];
                if (task.IsCompleted)
                {
                    if (task.IsFaulted) _log.LogWarning("Cannot invalidate dungeon geometry cache: " + task.Exception.GetBaseException());
                    _invalidations.RemoveAt(i);
                }
            }
        }

        public void Dispose()
        {
            _restore.Cancel();
            _validation.Cancel();
            _capture.Dispose();
            _memory.Clear();
            // Each remaining task gets a continuation that reads its Exception only on fault,
            // marking it observed so it is not reported as unobserved.
            foreach (Task<bool> task in _invalidations)
                task.ContinueWith(failed => { var ignored = failed.Exception; },
                    CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            _invalidations.Clear();
        }
    }
}
