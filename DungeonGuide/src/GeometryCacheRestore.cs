using System;
using System.Threading;
using System.Threading.Tasks;

namespace DungeonGuide
{
    /// <summary>
    /// Loads one session's geometry from disk on the cache worker and indexes it there, so the
    /// main thread only takes the finished result.
    /// </summary>
    internal sealed class GeometryCacheRestore
    {
        readonly GeometryCacheRepository _repository;
        readonly GeometryCacheWorker _worker;
        DungeonSession _session;
        Task<(CachedGeometry Geometry, ScanResult Scan)> _task;
        CancellationTokenSource _cancellation;

        public GeometryCacheRestore(GeometryCacheRepository repository, GeometryCacheWorker worker)
        {
            _repository = repository; _worker = worker;
        }

        /// <summary>A restore already pending, for this or another session, is replaced.</summary>
        public void Begin(DungeonSession session)
        {
            Cancel();
            string key = session.GeometryCacheKey;
            var cancellation = _cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            _session = session;
            _task = _worker.Enqueue(() =>
            {
                CachedGeometry geometry = _repository.Load(key, token);
                return (geometry, geometry == null ? null : CachedGeometryBinding.Index(geometry, token));
            });
        }

        /// <summary>
        /// True once, for the session the restore began for, when it has finished: a null geometry
        /// is a miss, and a failure comes back as the error.
        /// </summary>
        public bool TryTake(DungeonSession session, out CachedGeometry geometry, out ScanResult scan, out Exception error)
        {
            geometry = null; scan = null; error = null;
            if (_task == null || !ReferenceEquals(session, _session) || !_task.IsCompleted) return false;
            if (_task.IsFaulted) error = _task.Exception.GetBaseException();
            else (geometry, scan) = _task.Result;
            _task = null; _session = null;
            _cancellation.Dispose(); _cancellation = null;
            return true;
        }

        public void Cancel()
        {
            if (_task == null) return;
            _cancellation.Cancel();
            // The cancelled load is left to finish on the worker; its fault is read so it is not
            // reported as unobserved.
            var cancellation = _cancellation;
            _task.ContinueWith(done => { _ = done.Exception; cancellation.Dispose(); },
                CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            _task = null; _session = null; _cancellation = null;
        }
    }
}
