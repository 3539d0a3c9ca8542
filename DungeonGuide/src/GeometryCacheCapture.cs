using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BepInEx.Logging;

namespace DungeonGuide
{
    /// <summary>
    /// Encodes and saves geometry on the cache worker. Tick logs the saves that failed.
    /// </summary>
    internal sealed class GeometryCacheCapture : IDisposable
    {
        readonly GeometryCacheRepository _repository;
        readonly GeometryCacheWorker _worker;
        readonly ManualLogSource _log;
        readonly List<(string Key, CancellationTokenSource Cancellation, Task<bool> Task)> _pending =
            new List<(string, CancellationTokenSource, Task<bool>)>();

        public GeometryCacheCapture(GeometryCacheRepository repository, GeometryCacheWorker worker, ManualLogSource log)
        {
            _repository = repository; _worker = worker; _log = log;
        }

        /// <summary>A capture still pending for the key is replaced by this one.</summary>
        public void Enqueue(string key, CachedGeometry geometry)
        {
            Cancel(key);
            var cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            _pending.Add((key, cancellation, _worker.Enqueue(() =>
            {
                token.ThrowIfCancellationRequested();
                using (var writer = new GeometryCacheWriter())
                {
                    foreach (byte step in writer.Encode(key, geometry)) token.ThrowIfCancellationRequested();
                    return _repository.Save(key, writer.Payload, token);
                }
            })));
        }

        public void Cancel(string key)
        {
            foreach (var pending in _pending)
                if (pending.Key == key) pending.Cancellation.Cancel();
        }

        public void Tick()
        {
            // Walks backwards because finished saves are removed in place. A cancelled save is
            // expected and not logged.
            for (int i = _pending.Count - 1; i >= 0; i--)
            {
                var pending = _pending[i];
                if (!pending.Task.IsCompleted) continue;
                Exception error = pending.Task.Exception?.GetBaseException();
                if (error != null && !(error is OperationCanceledException))
                    _log.LogWarning("Cannot save dungeon geometry cache: " + error);
                pending.Cancellation.Dispose();
                _pending.RemoveAt(i);
            }
        }

        public void Dispose()
        {
            // Pending saves are cancelled; their faults are read so they are not reported as
            // unobserved.
            foreach (var pending in _pending)
            {
                pending.Cancellation.Cancel();
                var cancellation = pending.Cancellation;
                pending.Task.ContinueWith(done => { _ = done.Exception; cancellation.Dispose(); },
                    CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }
            _pending.Clear();
        }
    }
}
