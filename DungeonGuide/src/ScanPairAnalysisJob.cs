using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DungeonGuide;

/// <summary>
/// Off-thread CPU analysis of walk/gap pairs over already-collected floor
/// samples; all physics stays on the main thread.
/// 
/// NOT RESPONSIBLE FOR: iteration timing, account for the frame budget, or
/// any physics raycasting.
/// </summary>
internal sealed class ScanPairAnalysisJob : IDisposable
{
  private readonly CancellationTokenSource _cancellation = new();
  private readonly Task<PassagePairCatalog> _task;
  private bool _disposed;

  public ScanPairAnalysisJob(NavGraph graph,
                             IReadOnlyDictionary<(int x, int z), List<int>> columns)
  {
    var cancellation = _cancellation.Token;
    _task = Task.Run(() => PassagePairCatalog.Build(graph, columns, cancellation),
                     cancellation);
    // Observes the exception of a faulted task so it is not left unobserved. Runs only for faulted
    // tasks.
    _ = _task.ContinueWith(task => _ = task.Exception,
                           CancellationToken.None,
                           TaskContinuationOptions.NotOnRanToCompletion |
                               TaskContinuationOptions.NotOnCanceled |
                               TaskContinuationOptions.ExecuteSynchronously,
                           TaskScheduler.Default);
  }

  public bool TryComplete(out PassagePairCatalog catalog)
  {
    catalog = null;
    if (_disposed || !_task.IsCompleted) return false;
    // A faulted or cancelled task rethrows here; TryComplete returns false only after Dispose.
    catalog = _task.GetAwaiter().GetResult();
    return true;
  }

  public void Dispose()
  {
    if (_disposed) return;
    _disposed = true;
    _cancellation.Cancel();
    // The token source is disposed only after the task ends, so Build never touches a disposed
    // source.
    _ = _task.ContinueWith(_ => _cancellation.Dispose(), TaskScheduler.Default);
  }
}
