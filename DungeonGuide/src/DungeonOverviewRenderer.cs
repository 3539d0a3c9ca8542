/*
 * Keeps per-floor overview thumbnails in step with the current session. A change of session object
 * or scan graph discards all state first. Each Tick then advances an incremental catalog job and
 * spends the remaining frame budget on thumbnails. The catalog is built once per graph and updated
 * whenever the overview exploration revision moves on. Its job is an enumerator stepped once per
 * budget unit. The player's floor is advanced every tick, and one more floor is picked
 * round-robin, alternating between visible floors and all floors so that hidden floors preload
 * too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Builds and caches per-floor overview thumbnails for the current dungeon.
/// </summary>
internal sealed class DungeonOverviewRenderer : IDisposable
{
    private readonly FrameWorkBudget _budget = new(8192, 1);
    private readonly Dictionary<int, OverviewThumbnailRenderer> _thumbnails = new();
    private DungeonSession _session;
    private NavGraph _graph;
    private OverviewCatalogPair _catalog;
    private IEnumerator<byte> _catalogJob;
    private bool _revealAll;
    private int _visibleCursor, _allCursor, _revisionBase;
    private int _explorationRevision = -1;
    private bool _preloadAll;

    public IReadOnlyList<OverviewFloor> Floors => _catalog?.Visible(_revealAll) ?? Array.Empty<OverviewFloor>();
    public IReadOnlyList<OverviewFloor> AllFloors => _catalog?.AllFloors ?? Array.Empty<OverviewFloor>();
    public int Revision => _revisionBase + (_catalog?.Revision ?? 0);
    public bool Preparing => _catalog?.Ready != true;

    public Texture2D Texture(int floor) =>
        _thumbnails.TryGetValue(floor, out var renderer) ? renderer.Texture : null;

    public Rect Viewport(int floor) =>
        _thumbnails.TryGetValue(floor, out var renderer) ? renderer.Viewport : new Rect(0, 0, 1, 1);

    public bool CanSelect(int floor)
    {
        // Selection fails once the session's scan graph is no longer the cached one, and it only
        // succeeds for floors in the list shown under the current mode.
        if (_graph == null || _session?.Scan?.Graph != _graph)
            return false;
        foreach (var candidate in Floors)
            if (candidate.Floor == floor)
                return true;
        return false;
    }

    public void Tick(DungeonSession session, bool revealAll)
    {
        if (session?.Scan == null)
        {
            Dispose();
            return;
        }
        // Reference comparison: a new session object or a replaced scan graph throws away the
        // catalog and thumbnails before any work is done this tick.
        if (!ReferenceEquals(_session, session) || !ReferenceEquals(_graph, session.Scan.Graph))
            Reset(session);
        SetMode(session, revealAll);

        _budget.BeginFrame();
        UpdateCatalog(session);
        UpdateThumbnail(session);
    }

    private void Reset(DungeonSession session)
    {
        Dispose();
        _session = session;
        _graph = session.Scan.Graph;
    }

    private void SetMode(DungeonSession session, bool revealAll)
    {
        // Only an actual mode change bumps the revision and retargets the existing thumbnails, so
        // repeated ticks with the same flag cost nothing.
        if (_revealAll == revealAll)
            return;
        _revealAll = revealAll;
        _revisionBase++;
        foreach (var thumbnail in _thumbnails)
        {
            // Before the catalog exists, this passes null as the known frame.
            thumbnail.Value.SetKnownFrame(_catalog?.KnownFloor(thumbnail.Key), session.Scan.Spacing);
            thumbnail.Value.SetMode(revealAll);
        }
    }

    private void UpdateCatalog(DungeonSession session)
    {
        // A new job starts only when none is running. The first job builds the catalog from the
        // graph; later jobs update it when the current revision differs from the one recorded at
        // the previous start, so changes made during a job are picked up after it ends.
        if (_catalogJob == null && (_catalog == null || _explorationRevision != session.OverviewExploration.Revision))
        {
            _explorationRevision = session.OverviewExploration.Revision;
            if (_catalog == null)
            {
                _catalog = new OverviewCatalogPair();
                _catalogJob = _catalog.Build(_graph, session.OverviewExploration).GetEnumerator();
            }
            else
                _catalogJob = _catalog.Update(session.OverviewExploration).GetEnumerator();
        }
        // Each MoveNext costs one budget unit; the finished enumerator is disposed and cleared so
        // a later tick can start the next one.
        while (_catalogJob != null && _budget.TryStartWork())
        {
            if (!_catalogJob.MoveNext())
            {
                _catalogJob.Dispose();
                _catalogJob = null;
            }
        }
    }

    private void UpdateThumbnail(DungeonSession session)
    {
        if (AllFloors.Count == 0)
            return;
        // The player's floor is the floor height nearest the player's y; it is -1 without a local
        // player or floors, and a null catalog result skips it.
        var playerFloor = Player.m_localPlayer != null && session.Floors.Count > 0
            ? FloorDetector.Nearest(session.Floors, Player.m_localPlayer.transform.position.y)
            : -1;
        var current = _catalog.FullFloor(playerFloor);
        if (current != null)
            AdvanceThumbnail(session, current);
        AdvanceThumbnail(session, NextThumbnail());
    }

    private OverviewFloor NextThumbnail()
    {
        // The toggle makes calls alternate lists when reveal is off: with visible floors [0,2] and
        // all floors [0,1,2], successive picks are visible 0, all 0, visible 2, all 1.
        var useAll = _revealAll || _preloadAll || Floors.Count == 0;
        _preloadAll = !_preloadAll;
        var list = useAll ? AllFloors : Floors;
        // The modulo guards against a list that shrank since the cursor was stored, and each
        // cursor then holds the next index to use.
        var index = (useAll ? _allCursor : _visibleCursor) % list.Count;
        if (useAll)
            _allCursor = (index + 1) % list.Count;
        else
            _visibleCursor = (index + 1) % list.Count;
        return _catalog.FullFloor(list[index].Floor);
    }

    private void AdvanceThumbnail(DungeonSession session, OverviewFloor floor)
    {
        // Each advance first takes a budget unit; the renderer is created on demand and then draws
        // its own work from the same budget.
        if (!_budget.TryStartWork())
            return;
        if (!_thumbnails.TryGetValue(floor.Floor, out var renderer))
        {
            renderer = new OverviewThumbnailRenderer();
            _thumbnails.Add(floor.Floor, renderer);
        }
        renderer.Tick(session, floor, _catalog.KnownFloor(floor.Floor), _revealAll, _budget);
    }

    public void Dispose()
    {
        // Adding one to the combined revision keeps Revision increasing after the catalog is
        // dropped: base 2 with catalog 5 gives 7, and the new base is 8.
        _revisionBase = Revision + 1;
        _catalogJob?.Dispose();
        _catalogJob = null;
        _catalog = null;
        foreach (var thumbnail in _thumbnails.Values)
            thumbnail.Dispose();
        _thumbnails.Clear();
        _session = null;
        _graph = null;
        _explorationRevision = -1;
        _visibleCursor = _allCursor = 0;
        _preloadAll = false;
    }
}
