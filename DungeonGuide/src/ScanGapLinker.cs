/*
 * Handles distant pairs in one scan column that may still lack an edge. For each gap pair it
 * reserves a budget unit and skips the pair if it is already linked from→to. Otherwise it offers
 * the pair to the passage evaluator. Only if that adds nothing and the midpoint has no floor
 * support does it run the jump evaluator, which records a successful jump as a candidate edge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Links distant same-floor sample pairs that no walk or passage already
/// connects, optionally recording them as jump candidates.
/// 
/// NOT RESPONSIBLE FOR: walk-pair enumeration or passage boundary checks.
/// </summary>
internal sealed class ScanGapLinker
{
  private readonly GeometryPhysics _physics;
  private readonly PassageEvaluator _passages;
  private readonly JumpEvaluator _jumps;

  public ScanGapLinker(GeometryPhysics physics, PassageEvaluator passages,
                       JumpEvaluator jumps)
  {
    _physics = physics;
    _passages = passages;
    _jumps = jumps;
  }

  public IEnumerable<object> LinkColumn(ScanResult result, (int, int) column,
                                        FrameWorkBudget work)
  {
    foreach (var pair in result.Pairs.Gaps[column])
    {
      while (!work.TryStartWork())
      {
        yield return null;
        work.BeginFrame();
      }
      // Only edges leaving From are checked, so an edge from To back to From does not count.
      if (HasConnection(result.Graph, pair.From, pair.To)) continue;
      _passages.Connect(result.Graph, pair.From, pair.To);
      if (!TryGetGapEndpoints(result, pair.From, pair.To, out var start,
                              out var end))
        continue;
      foreach (object step in EvaluateJump(result, pair.From, pair.To, start,
                                           end, work))
        yield return step;
    }
  }

  private bool TryGetGapEndpoints(ScanResult result, int from, int to,
                                  out Vector3 start, out Vector3 end)
  {
    start = UnityPoints.V(result.Graph.Nodes[from].Position);
    end = UnityPoints.V(result.Graph.Nodes[to].Position);
    // The edge is checked again because the Connect call just before may have added one.
    return !HasConnection(result.Graph, from, to) &&
           !_physics.Supported((start + end) * 0.5f);
  }

  private IEnumerable<object> EvaluateJump(ScanResult result, int from, int to,
                                           Vector3 start, Vector3 end,
                                           FrameWorkBudget work)
  {
    bool candidate = false;
    // The callback hands back the evaluator's verdict once all its casts have been yielded.
    foreach (object cast in _jumps.Candidate(start, end, work,
                                             valid => candidate = valid))
      yield return cast;
    // A drop of more than 0.6 gives JumpDown. With a start at 5.0, an end at 4.3 is JumpDown,
    // while an end at 4.5, level or higher is JumpUp.
    if (candidate)
      RecordCandidate(result, from, to,
                      end.y < start.y - 0.6f ? PassageKind.JumpDown
                                             : PassageKind.JumpUp);
  }

  private static bool HasConnection(NavGraph graph, int from, int to) =>
      graph.Nodes[from].Edges.Exists(edge => edge.To == to);

  private static void RecordCandidate(ScanResult result, int from, int to,
                                      PassageKind kind)
  {
    // The candidate lookup must come directly after Connect, because it stores the last edge in
    // the From node's list under the pair of node keys.
    result.Graph.Connect(from, to, kind, false, false);
    var node = result.Graph.Nodes[from];
    var other = result.Graph.Nodes[to];
    result.TraversalCandidates[(node.Key, other.Key)] =
        node.Edges[node.Edges.Count - 1];
  }
}
