/*
 * Searches a scanned graph for a route that needs one grapple shot, as enumerables that yield
 * while the shared physics work budget is spent. Find tries launch nodes, then nearby columns,
 * then landing nodes, until the landing probe returns an anchor. That first hit fixes the launch,
 * landing, anchor and joined route. Recheck, Rebase and OrdinarySegmentsValid then recheck or
 * reshape that stored route.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace DungeonGuide
{
	sealed class GrappleRouteProbe
	{
		readonly GeometryPhysics _physics;
		readonly GrappleLandingProbe _probe;
		public Vector3 Anchor { get; private set; }
		/// <summary>
		/// Node indices of the grapple leg, set together with Anchor and Route when a landing probe
		/// succeeds.
		/// </summary>
		int _launch = -1, _landing = -1;
		public List<int> Route { get; private set; } = new List<int>();
		public GrappleRouteProbe(GeometryPhysics physics) { _physics = physics; _probe = new GrappleLandingProbe(physics); }
		/// <summary>
		/// Only the launch-to-landing pair of a found route counts as the grapple leg, so
		/// OrdinarySegmentsValid skips its edge check.
		/// </summary>
		public bool IsPassage(int from, int to) { return Route.Count > 0 && from == _launch && to == _landing; }
		public bool OrdinarySegmentsValid(NavGraph graph, RoutePolicy policy)
		{
			for (int i = 1; i < Route.Count; i++)
			{
				int a = Route[i - 1], b = Route[i];
				if (!IsPassage(a, b) && !graph.Nodes[a].Edges.Exists(edge => edge.To == b && policy.Allows(edge)))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// The route is kept as is when it already starts at start. Otherwise a planned walk to the
		/// launch node gets the route from the landing onward appended: approach [9, 4, 2] and
		/// route [5, 2, 7, 8], with launch 2 and landing 7, give [9, 4, 2, 7, 8].
		/// </summary>
		public bool Rebase(NavGraph graph, int start, RoutePolicy policy)
		{
			if (Route.Count == 0) return false; if (Route[0] == start) return true;
			List<int> approach = new RoutePlanner().Find(graph, start, node => node == _launch, policy);
			if (approach.Count == 0) return false;
			int first = Route.IndexOf(_landing); approach.AddRange(Route.GetRange(first, Route.Count - first)); Route = approach; return true;
		}
		public IEnumerable<object> Recheck(ScanResult scan, GrappleEquipment hook)
		{
			Vector3? anchor = null;
			foreach (object step in _probe.Check(UnityPoints.V(scan.Graph.Nodes[_launch].Position), UnityPoints.V(scan.Graph.Nodes[_landing].Position), hook, result => anchor = result)) yield return step;
			// A failed reprobe clears the route, so IsPassage and Rebase then report nothing.
			if (anchor.HasValue) Anchor = anchor.Value; else Route = new List<int>();
		}
		public IEnumerable<object> Find(ScanResult scan, int start, Predicate<int> target, RoutePolicy policy, GrappleEquipment hook)
		{
			GrappleRouteTopology topology = new GrappleRouteTopology();
			foreach (object step in topology.Build(scan.Graph, start, target, policy, _physics.Work)) yield return step;
			// With no landing node reachable under the policy, no candidate search runs and Route
			// is left untouched.
			if (!topology.HasLandings) yield break;
			GrappleCandidateIndex candidates = new GrappleCandidateIndex();
			// Launch candidates may lie this far away: the hook range plus the shot origin's
			// offset for a player at the origin facing forward, e.g. 20 plus 1.5 gives 21.5.
			float maximumOrigin = hook.Range + hook.ShotOrigin(Vector3.zero, Vector3.forward).magnitude;
			foreach (object step in candidates.Build(scan.Graph, topology, scan.Spacing, maximumOrigin, policy, _physics.Work)) yield return step;
			foreach (object step in FindCrossing(scan, topology, candidates, hook)) yield return step;
		}
		IEnumerable<object> FindCrossing(ScanResult scan, GrappleRouteTopology topology, GrappleCandidateIndex candidates, GrappleEquipment hook)
		{
			foreach (int launch in candidates.Sources)
			{
				foreach (object step in SearchLandings(scan, topology, candidates, launch, hook)) yield return step;
				if (Route.Count > 0) break;
			}
		}
		IEnumerable<object> SearchLandings(ScanResult scan, GrappleRouteTopology topology, GrappleCandidateIndex candidates, int source, GrappleEquipment hook)
		{
			Vector3 origin = UnityPoints.V(scan.Graph.Nodes[source].Position);
			foreach (var column in GrappleLandingColumns.Nearby(origin, hook.Range, scan.Spacing))
			{
				foreach (object step in SearchColumn(scan, topology, candidates, source, column, hook)) yield return step;
				if (Route.Count > 0) break;
			}
		}
		IEnumerable<object> SearchColumn(ScanResult scan, GrappleRouteTopology topology, GrappleCandidateIndex candidates, int source, (int, int) column, GrappleEquipment hook)
		{
			while (!_physics.Work.TryStartWork()) { yield return null; _physics.Work.BeginFrame(); }
			if (!candidates.Columns.TryGetValue(column, out List<int> columnNodes)) yield break;
			foreach (int destination in columnNodes)
			{
				if (!topology.IsLanding(destination)) continue;
				foreach (object step in CheckLanding(scan, topology, source, destination, hook)) yield return step;
				if (Route.Count > 0) break;
			}
		}
		IEnumerable<object> CheckLanding(ScanResult scan, GrappleRouteTopology topology, int source, int destination, GrappleEquipment hook)
		{
			Vector3? anchor = null;
			foreach (object step in _probe.Check(UnityPoints.V(scan.Graph.Nodes[source].Position), UnityPoints.V(scan.Graph.Nodes[destination].Position), hook, result => anchor = result)) yield return step;
			if (anchor.HasValue) { _launch = source; _landing = destination; Anchor = anchor.Value; Route = topology.Join(source, destination); }
		}
	}
}
