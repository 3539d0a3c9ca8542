using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Casts one column of the scan grid top-down to discover the floor levels
/// and their sample points.
/// 
/// NOT RESPONSIBLE FOR: pairing or linking samples into passages.
/// </summary>
internal sealed class ScanColumnSampler
{
  private readonly GeometryPhysics _physics;

  public ScanColumnSampler(GeometryPhysics physics) => _physics = physics;

  /// <summary>
  /// Yields null whenever the frame budget is exhausted, so the caller keeps enumerating on later
  /// frames.
  /// </summary>
  public IEnumerable<object> Sample(DungeonArea area, ScanResult result, int x,
                                    int z, FrameWorkBudget work)
  {
    var heights = new List<float>();
    foreach (var hit in CastColumn(area, result, x, z, work))
    {
      // Each reached sampled surface reserves and performs its support query
      // before permanently storing the point.
      if (!hit.HasValue)
      {
        yield return null;
        continue;
      }
      // Hits are filtered before reserving budget, so rejected hits cost only their cast.
      if (!IsFloorSurface(hit.Value, area, heights)) continue;
      while (!work.TryStartWork())
      {
        yield return null;
        work.BeginFrame();
      }
      // A rejected point's height is not recorded, so another surface near that height can still
      // be accepted.
      if (!_physics.Standing(hit.Value.point)) continue;
      heights.Add(hit.Value.point.y);
      RecordSample(result, x, z, hit.Value);
    }
  }

  private bool CastDown(float x, float z, float top, float bottom,
                        out RaycastHit hit) =>
      Physics.Raycast(new Vector3(x, top, z), Vector3.down, out hit,
                      top - bottom, _physics.Mask,
                      QueryTriggerInteraction.Ignore);

  private bool IsFloorSurface(RaycastHit hit, DungeonArea area,
                              List<float> heights) =>
      hit.normal.y >= 0.6f && !_physics.Excluded(hit.collider) &&
      !heights.Any(y => Mathf.Abs(y - hit.point.y) < 0.55f) &&
      (area.Rooms.Length == 0 ||
       area.Rooms.Any(bounds => bounds.SqrDistance(hit.point) < 4f));

  private static void RecordSample(ScanResult result, int x, int z,
                                   RaycastHit hit)
  {
    // Column lists hold indices into Graph.Nodes, taken before the node is appended.
    int index = result.Graph.Nodes.Count;
    result.Graph.Nodes.Add(
        new NavNode(UnityPoints.P(hit.point), hit.normal.y > 0.97f));
    if (!result.Columns.TryGetValue((x, z), out var column))
      result.Columns[(x, z)] = column = [];
    column.Add(index);
  }

  // A column with more candidate surfaces than the limit is flagged as
  // truncated rather than treated as complete.
  private IEnumerable<RaycastHit?> CastColumn(DungeonArea area,
                                              ScanResult result, int x, int z,
                                              FrameWorkBudget work)
  {
    float top = area.Bounds.max.y + 1f;
    float bottom = area.Bounds.min.y - 1f;
    int candidates = 0;
    // At most 160 casts per column. Reaching that count marks the result truncated.
    while (top > bottom && candidates++ < 160)
    {
      while (!work.TryStartWork())
      {
        yield return null;
        work.BeginFrame();
      }
      if (!CastDown(x * result.Spacing, z * result.Spacing, top, bottom,
                    out var hit))
        break;
      // The next cast starts 0.08 m below the hit so the same surface is not hit again.
      top = hit.point.y - 0.08f;
      yield return hit;
    }
    result.Truncated |= candidates >= 160;
  }
}
