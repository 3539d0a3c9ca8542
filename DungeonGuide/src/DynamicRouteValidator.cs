using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DungeonGuide
{
    /// <summary>
    /// Sweeps the next metres of the active route as the scan linked them and names the first thing
    /// in the way: the edge's own closed door, its unbroken obstacle, or anything else.
    /// </summary>
    internal sealed class DynamicRouteValidator
    {
        private const float Lookahead = 8f;
        private readonly GeometryPhysics _physics;
        private readonly RouteCursor _cursor;
        private readonly GuideText _text;
        private readonly List<Collider> _blockers = new List<Collider>();

        public DynamicRouteValidator(GeometryPhysics physics, RouteCursor cursor, GuideText text)
        {
            _physics = physics;
            _cursor = cursor;
            _text = text;
        }

        public string Inspect(DungeonSession session, NavigationCoordinator navigator, Player player)
        {
            var route = navigator.Route;
            var graph = session.Scan.Graph;
            float ahead = 0f;
            for (int i = _cursor.Nearest(graph, route, UnityPoints.P(player.transform.position));
                 i + 1 < route.Count && ahead < Lookahead; i++)
            {
                int from = route[i], to = route[i + 1];
                ahead += Point.Distance(graph.Nodes[from].Position, graph.Nodes[to].Position);
                var edge = graph.Nodes[from].Edges.Find(e => e.To == to);
                // Jumps, drops and grapple crossings follow an arc, which a straight sweep can't judge.
                if (edge == null || edge.Kind is PassageKind.Jump or PassageKind.Drop or PassageKind.Grapple ||
                    navigator.IsGrapplePassage(from, to)) continue;
                if (Blocked(UnityPoints.V(graph.Nodes[from].Position), UnityPoints.V(graph.Nodes[to].Position)))
                    return Hint(edge);
            }
            return null;
        }

        /// <summary>
        /// The same two sweeps PassageEvaluator links with. A sweep that overflows says nothing.
        /// </summary>
        private bool Blocked(Vector3 start, Vector3 end)
        {
            _blockers.Clear();
            return _physics.AddBlockers(start + Vector3.up * 0.6f, end + Vector3.up * 0.6f, 0.18f, _blockers) &&
                   _physics.AddBlockers(start + Vector3.up * 1.25f, end + Vector3.up * 1.25f, 0.18f, _blockers) &&
                   _blockers.Count > 0;
        }

        private string Hint(NavEdge edge)
        {
            if (edge.Kind == PassageKind.Door && _blockers.All(c => Owns(c.GetComponentInParent<Door>(), edge.Obstacle)))
                return _text.OpenDoor;
            if (edge.Kind == PassageKind.Breakable &&
                _blockers.All(c => Owns(c.GetComponentInParent<Destructible>(), edge.Obstacle)))
                return _text.BreakObstacle;
            return _text.RouteBlocked;
        }

        /// <summary>
        /// Door edges carry the door's name, breakable edges the prefab name without "(Clone)".
        /// </summary>
        private static bool Owns(Component owner, string obstacle) =>
            owner && owner.name.Replace("(Clone)", "").Trim() == obstacle?.Replace("(Clone)", "").Trim();
    }
}
