/*
 * Runs a floor analysis on a thread-pool task that the caller polls each tick. Dispose cancels the
 * token handed to the analysis and stops further results from being read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DungeonGuide
{
    internal sealed class FloorAnalysisJob : IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Task<FloorLayout> _task;
        private bool _disposed;

        public FloorAnalysisJob(FloorDetector detector, NavGraph graph, float spacing)
            : this(token => detector.Detect(graph, spacing, token))
        {
        }

        internal FloorAnalysisJob(Func<CancellationToken, FloorLayout> analyze)
        {
            var token = _cancellation.Token;
            _task = Task.Run(() => analyze(token), token);
            // Reading Exception on a faulted task marks the failure as observed, so it is not
            // raised later as an unobserved task exception.
            _task.ContinueWith(t => { _ = t.Exception; }, CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Returns false while the task is running and after disposal. For a faulted or cancelled
        /// task, GetResult rethrows the failure or a cancellation exception here.
        /// </summary>
        public bool TryComplete(out FloorLayout layout)
        {
            layout = null!;
            if (_disposed || !_task.IsCompleted) return false;
            layout = _task.GetAwaiter().GetResult();
            return true;
        }

        /// <summary>
        /// Repeated calls do nothing; Cancel runs before the source is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _cancellation.Cancel();
            _cancellation.Dispose();
        }
    }
}
