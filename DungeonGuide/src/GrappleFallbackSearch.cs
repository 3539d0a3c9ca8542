/*
 * Runs one grapple route search incrementally across frames. Request starts a probe job for a
 * scan, a start node and a target predicate, unless the current job or route can be kept. Advance
 * steps the job under the shared physics budget and rechecks a finished route every 2 seconds. It
 * discards all state when the scan, the equipment or the route's validity no longer holds. Route,
 * Anchor and IsPassage expose the probe's result.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
namespace DungeonGuide {
internal sealed class GrappleFallbackSearch(GeometryPhysics physics) {
	private readonly GeometryPhysics _physics = physics;
	private GrappleRouteProbe _probe = new(physics);
	private IEnumerator<object> _job;
	private ScanResult _scan;
	private GrappleEquipment _hook;
	/// <summary>
	/// A finished route is not rechecked before this unscaled time, and an empty search for the
	/// same start is not repeated before it.
	/// </summary>
	private float _retry;
	private Predicate<int> _target;
	private RoutePolicy _policy;
	public List<int> Route => _probe.Route;
	public bool Pending => _job != null;
	private int _start = -1;
	public Vector3 Anchor => _probe.Anchor;
	public bool IsPassage(int from, int to) => _probe.IsPassage(from, to);
	public void Reset() {
		_job?.Dispose(); _job = null; _scan = null; _hook = null;
		_target = null; _policy = null; _probe = new GrappleRouteProbe(_physics);
	}
	public void Request(ScanResult scan, int start, Predicate<int> target,
		RoutePolicy policy, Player player) {
		var hook = GrappleEquipment.Find(player);
		if (hook == null) { Reset(); return; }
		// A route that breaks the policy on its ordinary segments is dropped before the retain
		// check.
		if (_scan == scan && Route.Count > 0 &&
			!_probe.OrdinarySegmentsValid(scan.Graph, policy)) Reset();
		if (TryRetain(scan, start, target, policy, hook)) return;
		Reset(); _scan = scan; _start = start; _hook = hook;
		_target = target; _policy = policy;
		_job = _probe.Find(scan, start, target, policy, hook).GetEnumerator();
	}
	private bool TryRetain(ScanResult scan, int start, Predicate<int> target,
		RoutePolicy policy, GrappleEquipment hook) {
		// State is kept only for the same scan and item, and only if a job is running, the route
		// rebases onto the new start, or an empty result for the same start is still recent.
		if (_scan != scan || _hook?.Item != hook.Item) return false;
		if (!Pending && !((Route.Count > 0 && _probe.Rebase(scan.Graph, start, policy)) ||
			(Route.Count == 0 && _start == start && Time.unscaledTime < _retry)))
			return false;
		_start = start; _target = target; _policy = policy; return true;
	}
	public void Advance(DungeonSession session, Player player) {
		if (_scan == null) return;
		if (!CanContinue(session, player)) { Reset(); return; }
		if (_job == null) {
			// Without a job, only a found route is periodically rechecked; an empty result waits
			// for a new Request.
			if (Route.Count == 0 || Time.unscaledTime < _retry) return;
			_job = _probe.Recheck(_scan, _hook).GetEnumerator();
		}
		AdvanceJob();
		// Once the job ends, the route must still end on a target, obey the policy and rebase onto
		// the start, or all state is discarded.
		if (!Pending && Route.Count > 0 && (!_target(Route[Route.Count - 1]) ||
			!_probe.OrdinarySegmentsValid(_scan.Graph, _policy) ||
			!_probe.Rebase(_scan.Graph, _start, _policy))) Reset();
	}
	private bool CanContinue(DungeonSession session, Player player) =>
		_scan == session?.Scan && _hook != null && _hook.IsAvailable(player);
	private void AdvanceJob() {
		// The finally pauses the budget even if the job throws.
		var budget = _physics.Work; budget.BeginFrame(); budget.Resume();
		try { if (!_job.MoveNext()) { _job.Dispose(); _job = null;
			_retry = Time.unscaledTime + 2; } }
		finally { budget.Pause(); }
	}
}
}
