/*
 * Decides whether two graph nodes get an edge, and of what kind. Connect runs the cheap geometric
 * checks first: slope, then ground support at the quarter points. It then sweeps for blockers at
 * two heights and only then classifies: no blockers gives a walk or floor change, a matched door
 * gives a door edge, and anything else must match a breakable. ReadBlockers fills the shared
 * _blockers list and the classifiers read it, so these calls must stay in this order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Evaluates whether two walkable points are actually connected by an
/// obstacle-free, supported segment, and classifies the passage (plain walk,
/// climbable floor change, door, breakable barrier).
/// 
/// NOT RESPONSIBLE FOR: scanning/iteration lifecycle, jump candidates, or
/// rendering.
/// </summary>
internal sealed class PassageEvaluator
{
  /// <summary>
  /// Cleared at each blocker read, so its contents describe only the pair of the current Connect
  /// call.
  /// </summary>
  private readonly List<Collider> _blockers = new(32);
  private readonly BreakablePassageVerifier _breakables;
  private readonly DoorPassageVerifier _doors;
  private readonly GeometryPhysics _physics;

  public PassageEvaluator(GeometryPhysics physics, DoorPassageVerifier doors,
                          BreakablePassageVerifier breakables)
  {
    _physics = physics;
    _doors = doors;
    _breakables = breakables;
  }

  public void Connect(NavGraph graph, int from, int to)
  {
    var nodes = graph.Nodes;
    var start = UnityPoints.V(nodes[from].Position);
    var end = UnityPoints.V(nodes[to].Position);
    float horizontal = new Vector2(start.x - end.x, start.z - end.z).magnitude;
    if (!WithinSlopeLimit(start, end, horizontal)) return;
    if (!HasIntermediateSupport(start, end, horizontal)) return;
    if (!ReadBlockers(start, end)) return;
    ConnectPassage(graph, from, to, start, end);
  }

  /// <summary>
  /// The allowed rise is 0.85 per unit of horizontal distance plus 0.18. At 2 units apart the limit
  /// is 1.88, and points straight above each other may differ by only 0.18.
  /// </summary>
  private static bool WithinSlopeLimit(Vector3 start, Vector3 end,
                                       float horizontal) =>
      Mathf.Abs(start.y - end.y) <= horizontal * 0.85f + 0.18f;

  /// <summary>
  /// Spans of 1.9 or less pass without probing; longer spans need support at both the 25% and 75%
  /// points, while the midpoint is probed later for each kind.
  /// </summary>
  private bool HasIntermediateSupport(Vector3 start, Vector3 end,
                                      float horizontal) =>
      horizontal <= 1.9f ||
      _physics.Supported(Vector3.Lerp(start, end, 0.25f)) &&
          _physics.Supported(Vector3.Lerp(start, end, 0.75f));

  private bool ReadBlockers(Vector3 start, Vector3 end)
  {
    _blockers.Clear();
    // Two sweeps, raised 0.6 and 1.25 above the endpoints with 0.18 passed to each, collect into
    // one list, and if either returns false the pair gets no edge.
    return _physics.AddBlockers(start + Vector3.up * 0.6f,
                                end + Vector3.up * 0.6f, 0.18f, _blockers) &&
           _physics.AddBlockers(start + Vector3.up * 1.25f,
                                end + Vector3.up * 1.25f, 0.18f, _blockers);
  }

  private void ConnectPassage(NavGraph graph, int from, int to, Vector3 start,
                              Vector3 end)
  {
    if (_blockers.Count == 0)
    {
      ConnectWalk(graph, from, to, start, end);
      return;
    }
    if (_doors.Matches(_blockers, out var door))
    {
      ConnectDoor(graph, from, to, start, end, door);
      return;
    }
    ConnectBreakable(graph, from, to, start, end);
  }

  private void ConnectWalk(NavGraph graph, int from, int to, Vector3 start,
                           Vector3 end)
  {
    if (!_physics.Supported((start + end) * 0.5f))
      return;
    // A height difference above 0.25 marks a floor change. For example, a rise of 0.3 over 1.0
    // horizontally passes the slope limit of 1.03 and becomes FloorChange.
    var kind = Mathf.Abs(start.y - end.y) > 0.25f
                   ? PassageKind.FloorChange
                   : PassageKind.Walk;
    graph.Connect(from, to, kind, true, true);
  }

  private void ConnectDoor(NavGraph graph, int from, int to, Vector3 start,
                           Vector3 end, Door door)
  {
    // A door the player cannot open still gets an edge, only with permitted false, and the edge is
    // labelled with the door object's name.
    bool permitted = _doors.CanOpen(door);
    if (!_physics.Supported((start + end) * 0.5f))
      return;
    graph.Connect(from, to, PassageKind.Door, permitted, true, door.name);
  }

  private void ConnectBreakable(NavGraph graph, int from, int to, Vector3 start,
                                Vector3 end)
  {
    // Blockers that match neither a door nor a breakable leave the pair unconnected.
    if (!_breakables.Matches(_blockers, out var ownerKey, out bool canBreak))
      return;
    if (!_physics.Supported((start + end) * 0.5f))
      return;
    graph.Connect(from, to, PassageKind.Breakable, canBreak, true, ownerKey);
  }
}
