/*
 * Runs the geometry scan for a dungeon session as a Unity coroutine on the host behaviour. Each
 * pass samples geometry through the scanner in frame-budgeted slices. When a preview area exists,
 * a quick preview pass runs first and publishes a provisional floor layout. A full pass then
 * samples the whole area, runs floor analysis as a job polled each frame, persists the prepared
 * geometry cache and publishes the result into the session. After each wait the code checks that
 * the current-session delegate still returns the scanned session, and it stops quietly if not;
 * Guard wraps the whole job so a scanner exception ends it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;

namespace DungeonGuide;

internal sealed class SessionScanController
{
    private readonly MonoBehaviour _host;
    private readonly GuideSettings _settings;
    private readonly GeometryScanner _scanner;
    private readonly FloorDetector _floors;
    private readonly ManualLogSource _log;
    private readonly Func<DungeonSession> _current;
    private readonly Func<DungeonSession, byte[], CancellationToken, Task<bool>> _persist;
    /// <summary>
    /// Cancellation source for the current full pass's cache write. Start and BeginPass replace it,
    /// InvalidateCacheWrite cancels it, and PersistPrepared skips writing when its token is already
    /// cancelled.
    /// </summary>
    private CancellationTokenSource _cacheWrite;
    /// <summary>
    /// The session's GeometryMutationVersion captured when a full pass begins. If it was 4 then and
    /// is 5 at publish time, PublishScan marks the geometry dirty and needing a rescan.
    /// </summary>
    private int _sampleVersion;
    private Coroutine _scanJob;
    /// <summary>
    /// Set only while AnalyzeFloors runs; ReportProgress uses it to name the phase, and
    /// CancelAnalysis disposes it.
    /// </summary>
    private FloorAnalysisJob _floorAnalysis;
    /// <summary>
    /// _nextProgress is the earliest time the next progress line may be logged.
    /// </summary>
    private float _scanStarted, _nextProgress;
    private bool _preparingPreview;

    public event Action ScanCompleted;
    public event Action FullScanStarted;

    public SessionScanController(MonoBehaviour host, GuideSettings settings, GeometryScanner scanner,
                                 FloorDetector floors, ManualLogSource log, Func<DungeonSession> current,
                                 Func<DungeonSession, byte[], CancellationToken, Task<bool>> persist)
    {
        _host = host; _settings = settings; _scanner = scanner; _floors = floors; _log = log; _current = current; _persist = persist;
    }

    private DungeonSession Session => _current();

    /// <summary>
    /// Ignored while the session is already scanning. ScanPreviewArea.Create may return null, and
    /// then BuildScan runs only the full pass.
    /// </summary>
    public void Start(DungeonSession session)
    {
        if (session == null || session.Scanning) return;
        foreach (Bounds room in session.Area.Rooms)
            _log.LogInfo("Dungeon room bounds: size=" + room.size + ", center=" + room.center);
        _cacheWrite?.Dispose(); _cacheWrite = new CancellationTokenSource();
        session.Scanning = true;
        _scanStarted = Time.realtimeSinceStartup; _nextProgress = _scanStarted;
        DungeonArea preview = ScanPreviewArea.Create(session);
        _scanJob = _host.StartCoroutine(Guard(BuildScan(session, preview), session));
    }

    /// <summary>
    /// Cancels any pending cache write before disposing its source, then cancels the scanner's
    /// analysis and the floor job.
    /// </summary>
    public void CancelAnalysis()
    {
        InvalidateCacheWrite();
        _cacheWrite?.Dispose(); _cacheWrite = null;
        _scanner.CancelAnalysis();
        _floorAnalysis?.Dispose(); _floorAnalysis = null;
    }

    public void InvalidateCacheWrite() => _cacheWrite?.Cancel();

    /// <summary>
    /// Only stops the coroutine; it does not touch session.Scanning itself.
    /// </summary>
    public void Stop()
    {
        if (_scanJob != null) _host.StopCoroutine(_scanJob);
        _scanJob = null;
    }

    private IEnumerator BuildScan(DungeonSession session, DungeonArea preview)
    {
        if (preview != null) foreach (object wait in CoroutinePhase.Forward(BuildPass(session, preview, true))) yield return wait;
        // If the session changed during the preview, the full pass is skipped.
        if (!ReferenceEquals(Session, session)) yield break;
        foreach (object wait in CoroutinePhase.Forward(BuildPass(session, session.Area, false))) yield return wait;
    }

    private IEnumerator BuildPass(DungeonSession session, DungeonArea area, bool preview)
    {
        BeginPass(session, preview);
        ScanResult result = null;
        foreach (object wait in CoroutinePhase.Forward(SampleGeometry(area, value => result = value, preview))) yield return wait;
        if (!ReferenceEquals(Session, session)) yield break;
        // A preview with no nodes publishes nothing, and the full pass still follows.
        if (preview && result.Graph.Nodes.Count == 0) yield break;
        if (preview) { PublishPreview(session, result); yield break; }
        FloorLayout layout = null;
        foreach (object wait in CoroutinePhase.Forward(AnalyzeFloors(session, result, value => layout = value))) yield return wait;
        // Publishes only when analysis produced a layout and the session is still current.
        if (ReferenceEquals(Session, session) && layout != null) PublishScan(session, result, layout, preview);
    }

    /// <summary>
    /// Only a full pass gets a fresh cache-write token and a version snapshot, and raises
    /// FullScanStarted. _preparingPreview affects only the progress log.
    /// </summary>
    private void BeginPass(DungeonSession session, bool preview)
    {
        if (!preview)
        {
            _cacheWrite?.Dispose(); _cacheWrite = new CancellationTokenSource();
            _sampleVersion = session.GeometryMutationVersion; FullScanStarted?.Invoke();
        }
        _preparingPreview = preview;
    }

    /// <summary>
    /// Floors are classified relative to the local player, or to the run's saved start when there
    /// is no player. A result with no levels is not published.
    /// </summary>
    private void PublishPreview(DungeonSession session, ScanResult result)
    {
        Player player = Player.m_localPlayer;
        FloorLayout provisional = PreviewFloorClassifier.Classify(result.Graph,
            player ? UnityPoints.P(player.transform.position) : session.Data.start);
        if (provisional.Levels.Count > 0) PublishScan(session, result, provisional, true);
    }

    /// <summary>
    /// Preview results set partial geometry, needs-scan and still-scanning, with navigation not
    /// ready. Full results make navigation ready (which NavigationCoordinator.Recalculate requires)
    /// and end scanning; they set dirty and needs-scan only when the mutation version moved during
    /// the pass.
    /// </summary>
    private void PublishScan(DungeonSession session, ScanResult result, FloorLayout layout, bool preview)
    {
        session.OverviewExploration.Load(Array.Empty<string>());
        session.VisitedRoomCoverage.Load(Array.Empty<string>());
        session.Scan = result; session.Layout = layout; session.Floors = layout.Levels;
        session.GeometryRevision++;
        session.HasPartialGeometry = preview;
        session.GeometryDirty = !preview && _sampleVersion != session.GeometryMutationVersion;
        session.GeometryNeedsScan = preview || session.GeometryDirty;
        session.NavigationReady = !preview;
        session.Scanning = preview;
        _log.LogInfo((preview ? "Scan preview ready: " : "Scan complete: ") + session.Area.Id
            + ", nodes=" + result.Graph.Nodes.Count
            + ", floors=" + session.Floors.Count
            + ", incomplete=" + result.Truncated
            + ", elapsedSeconds=" + (Time.realtimeSinceStartup - _scanStarted).ToString("F1", CultureInfo.InvariantCulture));
        _log.LogInfo("Floor navigation landings=" + layout.LandingNodes.Count);
        ScanCompleted?.Invoke();
    }

    /// <summary>
    /// Steps the inner enumerator once per frame and logs progress between steps; an exception from
    /// a step ends the loop. The finally block clears Scanning and _scanJob only if this session is
    /// still current, so a newer session's job is left alone.
    /// </summary>
    private IEnumerator Guard(IEnumerator task, DungeonSession session)
    {
        try
        {
            while (MoveNextSafely(task))
            {
                ReportProgress(); yield return task.Current;
            }
        }
        finally
        {
            (task as IDisposable)?.Dispose();
            if (ReferenceEquals(Session, session)) { session.Scanning = false; _scanJob = null; }
        }
    }

    /// <summary>
    /// Settings are clamped before use: spacing 0.75 to 3, columns 1000 to 120000, budget 1 to
    /// 8192, milliseconds per frame 0.25 to 4. A spacing of 5 becomes 3.
    /// </summary>
    private IEnumerator SampleGeometry(DungeonArea area, Action<ScanResult> completed, bool preview) =>
        _scanner.Scan(area, Mathf.Clamp(_settings.Spacing.Value, 0.75f, 3f), Mathf.Clamp(_settings.Columns.Value, 1000, 120000),
            Mathf.Clamp(_settings.Budget.Value, 1, 8192), Mathf.Clamp(_settings.MillisecondsPerFrame.Value, 0.25f, 4f), completed, preview);

    private IEnumerator AnalyzeFloors(DungeonSession session, ScanResult result, Action<FloorLayout> completed)
    {
        // The cache key, spacing, truncation and entrance are captured before analysis starts, so
        // the prepared cache matches this scan. The entrance is included only when it was
        // observed.
        string expectedKey = session.GeometryCacheKey;
        float expectedSpacing = result.Spacing;
        bool expectedIncomplete = result.Truncated;
        Point? expectedEntrance = session.Area.ObservedEntrance ? session.Area.Entrance : null;
        GeometryCachePreparation preparation = new(expectedKey, expectedSpacing, expectedIncomplete, expectedEntrance);
        using FloorAnalysisJob analysis = new(token => preparation.Analyze(_floors, result.Graph, token));
        _floorAnalysis = analysis;
        try
        {
            FloorLayout layout = null;
            foreach (object wait in CoroutinePhase.Forward(AwaitAnalysis(analysis, session, value => layout = value))) yield return wait;
            if (!ReferenceEquals(Session, session) || layout == null) yield break;
            // Persisting finishes before the layout is handed back, so publishing waits on the
            // cache write.
            foreach (object wait in CoroutinePhase.Forward(PersistPrepared(session, preparation))) yield return wait;
            if (ReferenceEquals(Session, session)) completed(layout);
        }
        finally { if (ReferenceEquals(_floorAnalysis, analysis)) _floorAnalysis = null; }
    }

    private IEnumerator PersistPrepared(DungeonSession session, GeometryCachePreparation preparation)
    {
        // A preparation error skips only the write; AnalyzeFloors still publishes the layout.
        if (preparation.Error != null)
        {
            _log.LogWarning("Cannot prepare persistent geometry; keeping the live map: " + preparation.Error);
            yield break;
        }
        CancellationToken active = _cacheWrite?.Token ?? CancellationToken.None;
        // No payload or an already cancelled token means nothing is written.
        if (preparation.Payload == null || active.IsCancellationRequested) yield break;
        Task<bool> task = _persist(session, preparation.Payload, active);
        // Reading the exception marks a faulted task as observed, even when the wait below is
        // abandoned.
        task.ContinueWith(failed => _ = failed.Exception, CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        while (!task.IsCompleted)
        {
            yield return null;
            // A session change stops the waiting but does not cancel the write task.
            if (!ReferenceEquals(Session, session)) yield break;
        }
        // Cancellation is not logged. A completed task with a false result is logged as keeping a
        // newer cache.
        if (task.IsFaulted && task.Exception.GetBaseException() is not OperationCanceledException)
            _log.LogWarning("Cannot persist completed geometry; keeping the live map: " + task.Exception.GetBaseException());
        else if (!task.IsFaulted && !task.IsCanceled && !task.Result)
            _log.LogWarning("Preserving a newer geometry cache; the live map remains available.");
    }

    /// <summary>
    /// Every step is bracketed by BeginSlice and EndSlice, even when it throws. An exception is
    /// logged and reported as the end of the enumeration.
    /// </summary>
    private bool MoveNextSafely(IEnumerator task)
    {
        try
        {
            _scanner.BeginSlice();
            return task.MoveNext();
        }
        catch (Exception error)
        {
            _log.LogError("Geometry scan failed: " + error);
            return false;
        }
        finally
        {
            _scanner.EndSlice();
        }
    }

    private void ReportProgress()
    {
        float now = Time.realtimeSinceStartup;
        // Logs at most once every 5 seconds. _nextProgress starts at the scan start time, so the
        // first step logs at once.
        if (now < _nextProgress) return;
        _nextProgress = now + 5f;
        string phase = _floorAnalysis == null ? _scanner.Phase.ToString() : "FloorAnalysisJob";
        _log.LogInfo("Scan progress: preview=" + _preparingPreview
            + ", phase=" + phase
            + ", columns=" + _scanner.ProcessedColumns + ", nodes=" + _scanner.SampledNodes
            + ", steps=" + _scanner.WorkSteps
            + ", elapsedSeconds=" + (now - _scanStarted).ToString("F1", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Polls the job once per frame. If the session changes first, completed is never called and
    /// the caller's layout stays null.
    /// </summary>
    private IEnumerator AwaitAnalysis(FloorAnalysisJob analysis, DungeonSession session,
        Action<FloorLayout> completed)
    {
        FloorLayout result;
        while (!analysis.TryComplete(out result))
        {
            yield return null;
            if (!ReferenceEquals(Session, session)) yield break;
        }
        completed(result);
    }
}
