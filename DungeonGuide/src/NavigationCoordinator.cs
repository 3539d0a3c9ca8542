/*
 * Holds the current navigation goal (explore, chest, waypoint, entrance or floor) and turns it
 * into a route of graph node indices. The goal setters only record the target and clear any old
 * route, so a route exists only after Recalculate runs. Recalculate snaps the player onto the
 * scanned graph, settles floor goals, then asks the route planner for a path to any node that
 * IsDestination accepts. When the planner finds nothing, the grapple fallback search is asked for
 * a route, and AdvanceFallback later takes up whatever that search produces. Callers read Route,
 * Status and the grapple properties after these calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide;

internal sealed class NavigationCoordinator
{
    private readonly RoutePlanner _planner;
    private readonly GraphLocator _locator;
    private readonly FloorNavigationPolicy _floorPolicy;
    private readonly GrappleFallbackSearch _grapple;
    /// <summary>
    /// Target height for floor goals. Floor sets it, AdvanceFloorDestination replaces it with the
    /// next level's height, and ReachedFloor compares the player's y against it.
    /// </summary>
    private float _destinationHeight;
    /// <summary>
    /// Only the sign of the requested direction is kept (-1, 0 or 1), so Floor(f, h, 5) stores 1;
    /// it is passed to the policy's Next once the current floor is reached.
    /// </summary>
    private int _floorDirection;

    public WaypointRecord Waypoint { get; private set; }
    public NavigationGoal Goal { get; private set; }
    public NavigationStatus Status { get; private set; }
    public List<int> Route { get; private set; } = new List<int>();
    public ChestRecord Chest { get; private set; }
    public int DestinationFloor { get; private set; }
    public int FloorDirection => _floorDirection;

    public NavigationCoordinator(RoutePlanner planner, GraphLocator locator,
                                 FloorNavigationPolicy floorPolicy, GrappleFallbackSearch grapple)
    {
        _planner = planner; _locator = locator; _floorPolicy = floorPolicy; _grapple = grapple;
    }

    /// <summary>
    /// Unlike the goal setters, this also clears the goal and the floor direction. DestinationFloor
    /// and the height are left as they are, but this class reads them only while the goal is Floor.
    /// </summary>
    public void Stop()
    {
        _grapple.Reset();
        Goal = NavigationGoal.None; _floorDirection = 0; Chest = null; Waypoint = null; Route.Clear(); Status = NavigationStatus.None;
    }

    /// <summary>
    /// Like the other goal setters, this leaves Route empty and Status None until the next
    /// Recalculate.
    /// </summary>
    public void Explore()
    {
        InvalidateRoute(); Goal = NavigationGoal.Explore; Chest = null; Waypoint = null;
    }

    public void ToChest(ChestRecord chest)
    {
        InvalidateRoute(); Goal = NavigationGoal.Chest; Chest = chest; Waypoint = null;
    }

    public void ToWaypoint(WaypointRecord waypoint)
    {
        InvalidateRoute(); Goal = NavigationGoal.Waypoint; Chest = null; Waypoint = waypoint;
    }

    public void Entrance()
    {
        InvalidateRoute();
        Goal = NavigationGoal.Entrance;
        Chest = null;
        Waypoint = null;
    }

    /// <summary>
    /// The floor index stored here is overwritten in Recalculate, where the policy resolves a level
    /// from the height.
    /// </summary>
    public void Floor(int floor, float height, int direction)
    {
        InvalidateRoute();
        Goal = NavigationGoal.Floor;
        DestinationFloor = floor;
        _destinationHeight = height;
        _floorDirection = Math.Sign(direction);
        Chest = null;
        Waypoint = null;
    }

    /// <summary>
    /// Keeps the goal but drops the route and any grapple search, so a fallback route for an older
    /// target is not reused.
    /// </summary>
    public void InvalidateRoute()
    {
        _grapple.Reset();
        Route.Clear();
        Status = NavigationStatus.None;
    }

    /// <summary>
    /// Route is always replaced with a fresh list rather than cleared, so a caller still holding
    /// the previous list sees it unchanged. A missing goal, a missing scan, or a session whose
    /// navigation is not ready (for example during a preview scan) leaves an empty route with
    /// status None rather than an error.
    /// </summary>
    public void Recalculate(DungeonSession session, Vector3 player)
    {
        Route = new List<int>();
        Status = NavigationStatus.None;
        if (Goal == NavigationGoal.None || session.Scan == null || !session.NavigationReady) return;
        int start = _locator.Snap(session.Scan, player, 3.2f);
        // The player must lie within 3.2 units of a node; points such as chests are snapped later
        // with a wider 4.5 radius.
        if (start < 0) { Status = NavigationStatus.OffGraph; return; }
        // Resolve destination (selecting the next level or abandoning an
        // unreachable one) before searching nodes in that level's range.
        if (!PrepareFloorDestination(session, start, player)) return;
        FindRoute(session, start);
    }

    /// <summary>
    /// Returns false when no search should follow, with Status already set. For a non-floor goal it
    /// returns true. If the policy resolves no level, the status is NoRoute. If the floor is not
    /// yet reached, the search heads to DestinationFloor. If it is reached, the goal steps to the
    /// next level, or the status becomes FloorLimit.
    /// </summary>
    private bool PrepareFloorDestination(DungeonSession session, int start, Vector3 player)
    {
        if (Goal != NavigationGoal.Floor) return true;

        DestinationFloor = _floorPolicy.Resolve(session.Layout, _destinationHeight);
        if (DestinationFloor < 0) { Status = NavigationStatus.NoRoute; return false; }
        return !ReachedFloor(session, start, player) || AdvanceFloorDestination(session);
    }

    /// <summary>
    /// All three checks must hold: the start node is on the destination level, the player is within
    /// 0.75 of the target height, and the player is on the ground. Against a height of 10, y 10.5
    /// passes and y 10.9 fails.
    /// </summary>
    private bool ReachedFloor(DungeonSession session, int start, Vector3 player)
    {
        return _floorPolicy.IsDestination(session.Scan.Graph, session.Layout, start, DestinationFloor) &&
            Math.Abs(player.y - _destinationHeight) <= 0.75f && Player.m_localPlayer.IsOnGround();
    }

    /// <summary>
    /// The grapple search is reset because the target level changes. The new height is taken from
    /// session.Floors, so the next Resolve picks this new level.
    /// </summary>
    private bool AdvanceFloorDestination(DungeonSession session)
    {
        _grapple.Reset();
        DestinationFloor = _floorPolicy.Next(session.Layout, _destinationHeight, _floorDirection);
        if (DestinationFloor < 0) { Status = NavigationStatus.FloorLimit; return false; }
        _destinationHeight = session.Floors[DestinationFloor]; return true;
    }

    /// <summary>
    /// Returns -1 for explore and floor goals, and IsDestination then ignores it. A failed snap
    /// also gives -1, and no node matches that.
    /// </summary>
    private int ResolvePointDestination(DungeonSession session)
    {
        int destination = -1;
        if (Goal == NavigationGoal.Chest)
            destination = _locator.Snap(session.Scan, UnityPoints.V(Chest.position), 4.5f);
        if (Goal == NavigationGoal.Waypoint)
        {
            // A waypoint is snapped only within its nearest floor, so a node on a level above or
            // below is not chosen. Chests and the entrance are snapped without a floor filter.
            int floor = FloorDetector.Nearest(session.Floors, Waypoint.position.y);
            destination = _locator.Snap(session.Scan, UnityPoints.V(Waypoint.position), 4.5f, floor);
        }
        if (Goal == NavigationGoal.Entrance)
        {
            // Uses the saved run's start when the area has no entrance.
            var target = session.Area.Entrance ?? session.Data.start;
            destination = _locator.Snap(session.Scan, UnityPoints.V(target), 4.5f);
        }
        return destination;
    }

    private void FindRoute(DungeonSession session, int start)
    {
        var scan = session.Scan;
        int pointDestination = ResolvePointDestination(session);
        var policy = new RoutePolicy();
        Route = _planner.Find(scan.Graph, start,
            n => IsDestination(session, n, pointDestination), policy);
        // A planner route wins, and any earlier fallback search is discarded.
        if (Route.Count > 0) { _grapple.Reset(); return; }
        _grapple.Request(scan, start, n => IsDestination(session, n, pointDestination),
            policy, Player.m_localPlayer);
        Route = _grapple.Route;
        // When the fallback gives no route here, the status is ExplorationExhausted for explore
        // goals and NoRoute otherwise; AdvanceFallback can still replace it later.
        if (Route.Count == 0) Status = Goal == NavigationGoal.Explore ? NavigationStatus.ExplorationExhausted : NavigationStatus.NoRoute;
    }

    public bool SearchingGrapple => _grapple.Pending;
    /// <summary>
    /// True only while Route is the very list the fallback owns, so a planner route never counts as
    /// a grapple route even if the fallback still holds one.
    /// </summary>
    public bool RequiresGrapple => _grapple.Route.Count > 0 && ReferenceEquals(Route, _grapple.Route);
    public Vector3 GrappleAnchor => _grapple.Anchor;
    public bool IsGrapplePassage(int from, int to) => RequiresGrapple && _grapple.IsPassage(from, to);

    /// <summary>
    /// Steps the fallback search. If the current route came from the fallback and that route is now
    /// empty, the route is dropped with NoRoute. Any non-empty fallback route is adopted and the
    /// status cleared.
    /// </summary>
    public void AdvanceFallback(DungeonSession session, Player player)
    {
        bool wasGrappleRoute = RequiresGrapple;
        _grapple.Advance(session, player);
        if (wasGrappleRoute && _grapple.Route.Count == 0)
        {
            Route = new List<int>();
            Status = NavigationStatus.NoRoute;
        }
        if (_grapple.Route.Count > 0) { Route = _grapple.Route; Status = NavigationStatus.None; }
    }

    /// <summary>
    /// Explore accepts any node not yet recorded as explored, Floor accepts any node the policy
    /// assigns to DestinationFloor, and the point goals accept only the snapped node.
    /// </summary>
    private bool IsDestination(DungeonSession session, int node, int pointDestination) =>
        Goal == NavigationGoal.Explore ? !session.Exploration.Has(session.Scan.Graph.Nodes[node])
        : Goal == NavigationGoal.Floor
              ? _floorPolicy.IsDestination(session.Scan.Graph, session.Layout, node, DestinationFloor)
              : node == pointDestination;
}
