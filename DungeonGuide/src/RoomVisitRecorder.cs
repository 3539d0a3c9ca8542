/*
 * Keeps room visit coverage in step with the session's scan graph and spreads the work over
 * frames. Track records direct room entries and rebuilds the node and room-layer indexes whenever
 * the session or graph object changes. It then advances one work iterator under a per-frame
 * budget. That iterator first builds the indexes and restores coverage already explored, then
 * repeatedly runs AddCoverage, which drains new exploration changes and room visits from
 * persistent cursors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Per-frame tracking of room entry, room-floor visit coverage, and
/// initial index/coverage build.
/// 
/// NOT RESPONSIBLE FOR: passage verification or rendering.
/// </summary>
internal sealed class RoomVisitRecorder
{
  /// <summary>
  /// Graph nodes grouped by room id and floor layer; a node inside several room volumes appears in
  /// each room's group.
  /// </summary>
  private readonly Dictionary<(string room, int layer), List<NavNode>> _layers =
      [];
  private readonly Dictionary<string, DungeonRoom> _rooms = [];
  private readonly Dictionary<string, NavNode> _nodes = [];
  // One bounded operation is reserved before each graph object is examined.
  private readonly FrameWorkBudget _budget = new(8192, 0.25);
  private DungeonSession _session;
  private NavGraph _graph;
  /// <summary>
  /// Cursors into visitedRooms and Exploration.Changes. They survive between AddCoverage runs, so
  /// each entry is handled once per graph, and only a rebuild resets them.
  /// </summary>
  private int _visits;
  private int _cursor;
  private IEnumerator<byte> _work;

  public void Track(DungeonSession session, Vector3 player)
  {
    RoomEntryRecorder.Track(session, player);
    EnsureGraph(session);
    AdvanceCoverage(session);
  }

  private void EnsureGraph(DungeonSession session)
  {
    // These are reference checks, so a replaced graph object triggers a full rebuild even if its
    // content is the same.
    if (ReferenceEquals(_session, session) &&
        ReferenceEquals(_graph, session.Scan?.Graph))
      return;
    _work?.Dispose();
    _session = session;
    _graph = session.Scan?.Graph;
    _layers.Clear();
    _rooms.Clear();
    _nodes.Clear();
    _visits = _cursor = 0;
    _work = InitializeCoverage(session).GetEnumerator();
  }

  private void AdvanceCoverage(DungeonSession session)
  {
    // Once a run finishes, _work is null and the loop stops. The next frame starts a fresh
    // AddCoverage run here, which resumes from the cursors.
    _work ??= AddCoverage(session).GetEnumerator();
    _budget.BeginFrame();
    while (_work != null && _budget.TryStartWork())
      if (!_work.MoveNext())
      {
        _work.Dispose();
        _work = null;
      }
  }

  public void Reset()
  {
    _work?.Dispose();
    _work = null;
    // Clearing _session makes the next Track rebuild the indexes and reset both cursors.
    _session = null;
    _graph = null;
    _layers.Clear();
    _rooms.Clear();
    _nodes.Clear();
  }

  private IEnumerable<byte> InitializeCoverage(DungeonSession session)
  {
    foreach (var step in BuildIndex(session)) yield return step;
    foreach (var step in RestoreKnownCoverage(session)) yield return step;
  }

  private IEnumerable<byte> BuildIndex(DungeonSession session)
  {
    foreach (var room in session.Area.RoomVolumes)
      _rooms[room.Id] = room;
    // Rooms are indexed even without a graph, but then no node work follows.
    if (_graph == null) yield break;
    foreach (var node in _graph.Nodes)
    {
      yield return 0;
      _nodes[node.Key] = node;
      foreach (var step in IndexRoomLayers(session.Area, node))
        yield return step;
    }
  }

  private IEnumerable<byte> IndexRoomLayers(DungeonArea area, NavNode node)
  {
    // Nodes with a negative floor join no layer, so no room visit ever reveals them.
    if (node.Floor < 0) yield break;
    foreach (var room in area.RoomVolumes)
    {
      yield return 0;
      if (!room.Contains(UnityPoints.V(node.Position))) continue;
      AddLayerNode(room.Id, node);
    }
  }

  private void AddLayerNode(string room, NavNode node)
  {
    var key = (room, node.Floor);
    if (!_layers.TryGetValue(key, out var group))
    {
      group = [];
      _layers.Add(key, group);
    }
    group.Add(node);
  }

  private IEnumerable<byte> RestoreKnownCoverage(DungeonSession session)
  {
    if (_graph == null) yield break;
    foreach (var node in _graph.Nodes)
    {
      yield return 0;
      // Nodes the exploration record already holds are revealed on the overview straight away.
      if (session.Exploration.Has(node))
        session.OverviewExploration.Reveal(node);
    }
  }

  private IEnumerable<byte> AddCoverage(DungeonSession session)
  {
    // New walked nodes drain independently of visits and indexing.
    foreach (var step in CopyExplorationAdditions(session)) yield return step;
    // The count is read once, so visits added during this run wait for the next run.
    int count = session.Data.visitedRooms.Count;
    while (_visits < count)
    {
      yield return 0;
      var visit = session.Data.visitedRooms[_visits++];
      foreach (var node in FindVisitedLayer(session, visit))
      {
        yield return 0;
        session.VisitedRoomCoverage.Reveal(node);
        session.OverviewExploration.Reveal(node);
      }
    }
  }

  private IEnumerable<byte> CopyExplorationAdditions(DungeonSession session)
  {
    // Changes appended later are picked up by the next run from _cursor. A change whose key is
    // missing from the node index is still consumed but reveals nothing.
    int count = session.Exploration.Changes.Count;
    while (_cursor < count)
    {
      yield return 0;
      if (_nodes.TryGetValue(session.Exploration.Changes[_cursor++].Key,
                             out var node))
        session.OverviewExploration.Reveal(node);
    }
  }

  private IEnumerable<NavNode> FindVisitedLayer(DungeonSession session,
                                                RoomVisit visit)
  {
    if (_graph == null || visit == null || visit.room == null ||
        !_rooms.TryGetValue(visit.room, out var room))
      return [];
    // The visit's height inside the room is resolved to a floor layer. A negative result, or a
    // layer with no indexed nodes, yields an empty set.
    int layer = RoomVisitLayerPolicy.Resolve(session.Floors,
                                             room.Height(visit.local),
                                             session.HasPartialGeometry);
    return layer >= 0 && _layers.TryGetValue((visit.room, layer), out var nodes)
               ? (IEnumerable<NavNode>)nodes
               : [];
  }
}
