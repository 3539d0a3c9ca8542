/*
 * Re-checks saved special passages against the live world over several frames before navigation is
 * marked ready. Begin marks the session not ready and queues the Verify iterator. Tick then
 * advances that iterator each frame through Advance, under the shared physics work budget, and
 * NavigationReady becomes true when it finishes. A change of session or scan object, or a scan
 * starting, cancels the run, while teleporting only pauses it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Re-verifies every saved special passage on load, so a stale, pre-existing
/// map can't keep a route open after a dungeon layout change.
/// 
/// NOT RESPONSIBLE FOR: passability-override authoring, persistence, or
/// rendering.
/// </summary>
internal sealed class RestoredPassageValidation
{
  private readonly List<Collider> _blockers = [];
  private readonly BreakablePassageVerifier _breakables;
  private readonly DoorPassageVerifier _doors;
  private readonly GeometryPhysics _physics;
  private ScanResult _scan;
  private DungeonSession _session;
  private IEnumerator<object> _work;

  public RestoredPassageValidation(GeometryPhysics physics,
                                   DoorPassageVerifier doors,
                                   BreakablePassageVerifier breakables)
  {
    _physics = physics;
    _doors = doors;
    _breakables = breakables;
  }

  public void Begin(DungeonSession session)
  {
    Cancel();
    // Sessions with partial or outdated geometry are left not ready, and nothing is queued for
    // them.
    if (session.HasPartialGeometry || session.GeometryNeedsScan)
    {
      session.NavigationReady = false;
      return;
    }
    _session = session;
    _scan = session.Scan;
    session.NavigationReady = false;
    _work = Verify().GetEnumerator();
  }

  public void Tick(DungeonSession current)
  {
    if (_work == null) return;
    if (!ReferenceEquals(current, _session) ||
        !ReferenceEquals(current.Scan, _scan) || current.Scanning)
    {
      Cancel();
      return;
    }
    if (Player.m_localPlayer && Player.m_localPlayer.IsTeleporting()) return;
    Advance();
  }

  private void Advance()
  {
    var work = _physics.Work;
    // Each Tick makes one MoveNext call, which keeps running until a Reserve step finds the budget
    // exhausted and yields. Pause sits in finally, so it runs even if verification throws.
    work.BeginFrame();
    work.Resume();
    try
    {
      if (!_work.MoveNext())
      {
        _session.NavigationReady = true;
        Cancel();
      }
    }
    finally
    {
      work.Pause();
    }
  }

  private IEnumerable<object> Verify()
  {
    // A destroyed obstacle leaves at the end of its frame, so the checks start a frame later.
    yield return null;
    // Rebuilding the special passage set is paced too: a budget unit is reserved before each step
    // it yields.
    foreach (var _ in _scan.SpecialPassages.Build(_scan.Graph))
      foreach (var step in Reserve())
        yield return step;
    foreach (var (from, edge) in _scan.SpecialPassages.Passages)
    {
      // Cleared first, so an edge whose midpoint lacks support or whose sweeps fail stays
      // unverified.
      edge.Verified = false;
      foreach (var result in Check(_scan.Graph.Nodes[from].Position,
                                   _scan.Graph.Nodes[edge.To].Position, edge))
        yield return result;
    }
  }

  private IEnumerable<object> Check(Point from, Point to, NavEdge edge)
  {
    var start = UnityPoints.V(from);
    var end = UnityPoints.V(to);
    foreach (var step in Reserve())
      yield return step;
    if (!_physics.Supported((start + end) * 0.5f)) yield break;
    bool complete = false;
    // The callback carries the sweep outcome out of the nested iterator, because an iterator
    // cannot return a value alongside its yields.
    foreach (var blocker in ReadBlockers(start, end, result =>
                                                         complete = result))
      yield return blocker;
    if (complete) edge.Verified = Permitted(edge.Kind);
  }

  private IEnumerable<object> ReadBlockers(Vector3 start, Vector3 end,
                                           System.Action<bool> complete)
  {
    _blockers.Clear();
    foreach (var step in Reserve())
      yield return step;
    if (!_physics.AddBlockers(start + Vector3.up * 0.6f, end + Vector3.up * 0.6f,
                              0.18f, _blockers))
    {
      // A failed lower sweep skips the upper sweep and reports the read as incomplete.
      complete(false);
      yield break;
    }
    foreach (var step in Reserve())
      yield return step;
    complete(_physics.AddBlockers(start + Vector3.up * 1.25f,
                                  end + Vector3.up * 1.25f, 0.18f, _blockers));
  }

  private bool Permitted(PassageKind kind)
  {
    // An edge whose path is now clear counts as verified whatever its kind. Otherwise a door needs
    // a match the player can open, and every other kind needs a breakable match with canBreak
    // true.
    if (_blockers.Count == 0) return true;
    if (kind == PassageKind.Door)
      return _doors.Matches(_blockers, out var door) && _doors.CanOpen(door);
    return _breakables.Matches(_blockers, out _, out bool canBreak) && canBreak;
  }

  private IEnumerable<object> Reserve()
  {
    // Loops until the budget grants one unit, starting a new frame's allowance after each yield.
    while (!_physics.Work.TryStartWork())
    {
      yield return null;
      _physics.Work.BeginFrame();
    }
  }

  public void Cancel()
  {
    // Cancel does not touch NavigationReady, so a run cancelled by Tick leaves navigation not
    // ready.
    _work?.Dispose();
    _work = null;
    _session = null;
    _scan = null;
    _blockers.Clear();
  }
}
