using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Reveals the scan's nodes around the player within the physics work budget. The nearby half of
/// the radius restarts whenever the player changes column or floor; the distant ring restarts only
/// once its sweep is done, so a moving player does not keep it from reaching its far columns.
/// </summary>
internal sealed class ExplorationRecorder
{
    private readonly GeometryPhysics _physics;
    private readonly GuideSettings _settings;
    private readonly ExplorationSweep _sweep = new();
    private readonly System.Func<Point, Point, bool> _sight;
    private ScanResult _scan;
    private Exploration _exploration;
    private (int X, int Z, int Floor) _cell;
    private bool _distantDue;

    public ExplorationRecorder(GeometryPhysics physics, GuideSettings settings)
    {
        _physics = physics;
        _settings = settings;
        _sight = Sight;
    }

    public void Track(ScanResult scan, Exploration exploration, Vector3 position, Vector3 eye, int floor)
    {
        if (floor < 0) return;
        float radius = Mathf.Min(_settings.ExploreRadius.Value, ExplorationRevealPolicy.MaximumRadius);
        var cell = (Mathf.RoundToInt(position.x / scan.Spacing), Mathf.RoundToInt(position.z / scan.Spacing), floor);
        bool fresh = !ReferenceEquals(scan, _scan) || !ReferenceEquals(exploration, _exploration);
        if (fresh) { Reset(); _scan = scan; _exploration = exploration; }
        if (fresh || cell != _cell)
        {
            _cell = cell;
            _distantDue = true;
            _sweep.RefreshNearby(Nodes(scan, position, radius / 2f, 0));
        }
        if (_distantDue && !_sweep.HasDistant)
        {
            _distantDue = false;
            int near = 2 * Mathf.CeilToInt(radius / 2f / scan.Spacing) + 1;
            _sweep.RefreshDistant(Nodes(scan, position, radius, near * near));
        }
        // The horizontal radius is the same from the eye as from the feet.
        var player = UnityPoints.P(eye);
        var budget = _physics.Work;
        budget.BeginFrame();
        budget.Resume();
        try
        {
            while (budget.TryStartWork() && _sweep.TryTake(out var node))
                ExplorationRevealPolicy.TryReveal(exploration, node, player, floor, _sight, radius);
        }
        finally { budget.Pause(); }
    }

    public void Reset()
    {
        _sweep.Reset();
        _scan = null;
        _exploration = null;
        _distantDue = false;
    }

    /// <summary>
    /// Visible raises both ends .65, so the eye is lowered by as much to look from the eye itself.
    /// </summary>
    private bool Sight(Point eye, Point node) =>
        _physics.Visible(UnityPoints.V(eye) + Vector3.down * .65f, UnityPoints.V(node));

    /// <summary>
    /// Nodes of the columns within range, nearest ring first, after the first skip columns.
    /// </summary>
    private static IEnumerable<NavNode> Nodes(ScanResult scan, Vector3 position, float range, int skip)
    {
        foreach (var column in GrappleLandingColumns.Nearby(position, range, scan.Spacing).Skip(skip))
            if (scan.Columns.TryGetValue(column, out var nodes))
                foreach (int index in nodes) yield return scan.Graph.Nodes[index];
    }
}
