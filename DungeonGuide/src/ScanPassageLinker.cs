using System.Collections.Generic;

namespace DungeonGuide;

/// <summary>
/// Links proven walk pairs and distant gaps across all scan columns, yielding
/// one unit of work at a time.
/// 
/// NOT RESPONSIBLE FOR: column sampling or jump-candidate geometry.
/// </summary>
internal sealed class ScanPassageLinker
{
  private readonly PassageEvaluator _passages;
  private readonly ScanGapLinker _gaps;

  public ScanPassageLinker(PassageEvaluator passages, ScanGapLinker gaps)
  {
    _passages = passages;
    _gaps = gaps;
  }

  public IEnumerable<object> Link(ScanResult result, FrameWorkBudget work)
  {
    // Each column and each pair costs one budget unit. Walks link before gaps, so gap linking
    // skips pairs a walk already joined.
    foreach (var column in result.Columns.Keys)
    {
      while (!work.TryStartWork())
      {
        yield return null;
        work.BeginFrame();
      }
      foreach (object step in LinkWalks(result, column, work)) yield return step;
      foreach (object step in _gaps.LinkColumn(result, column, work)) yield return step;
    }
  }

  private IEnumerable<object> LinkWalks(ScanResult result, (int, int) column,
                                        FrameWorkBudget work)
  {
    foreach (var pair in result.Pairs.Walks[column])
    {
      while (!work.TryStartWork())
      {
        yield return null;
        work.BeginFrame();
      }
      _passages.Connect(result.Graph, pair.From, pair.To);
    }
  }
}
