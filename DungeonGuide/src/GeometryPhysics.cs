/*
 * Runs Unity physics queries against a fixed set of solid layers: sphere casts for passage
 * clearance and blocker collection, a capsule overlap for standing room, and a downward ray for
 * footing. All queries share one exclusion rule that ignores triggers, characters and containers.
 * Each query fills a preallocated hit buffer, and a full buffer counts as an overflow and makes
 * the query fail. ConfigureBudget replaces the work budget that callers read through Work.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide {

internal sealed class GeometryPhysics {
	public int Mask { get; } = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
	public FrameWorkBudget Work { get; private set; } = new FrameWorkBudget(4096, 1, null, () => Time.frameCount);
	/// <summary>
	/// Callers compare this count before and after a scan and mark the result truncated if it
	/// changed.
	/// </summary>
	public long BufferOverflows { get; private set; }

	/// <summary>
	/// A hit count that reaches the 128-entry buffer may have dropped hits, so each query treats it
	/// as an overflow.
	/// </summary>
	private readonly RaycastHit[] _passageHits = new RaycastHit[128];
	private readonly RaycastHit[] _clearanceHits = new RaycastHit[128];
	private readonly Collider[] _standingHits = new Collider[128];

	public void ConfigureBudget(int steps, float milliseconds) => Work = new FrameWorkBudget(
		steps, milliseconds, null, () => Time.frameCount);

	public bool Excluded(Collider c) =>
		!c || c.isTrigger || c.GetComponentInParent<Character>() || c.GetComponentInParent<Container>();
	public bool AddBlockers(Vector3 a, Vector3 b, float radius, List<Collider> blockers) {
		var delta = b - a;
		// Segments shorter than 1 cm pass without a cast, because a zero-length direction cannot
		// be normalized.
		if (delta.magnitude < .01f) return true;
		int count = Physics.SphereCastNonAlloc(a, radius, delta.normalized, _passageHits, delta.magnitude,
			Mask, QueryTriggerInteraction.Ignore);
		// On overflow nothing is added, and false tells the caller the blocker list is incomplete.
		if (count >= _passageHits.Length) { BufferOverflows++; return false; }
		for (int i = 0; i < count; i++) {
			var collider = _passageHits[i].collider;
			// The Contains check keeps the list free of duplicates across repeated calls.
			if (!Excluded(collider) && !blockers.Contains(collider)) blockers.Add(collider);
		}
		return true;
	}

	public bool Clear(Vector3 a, Vector3 b, float radius = .15f) {
		var delta = b - a;
		if (delta.magnitude < .01f) return true;
		var count = Physics.SphereCastNonAlloc(a, radius, delta.normalized, _clearanceHits,
			delta.magnitude, Mask, QueryTriggerInteraction.Ignore);
		if (count >= _clearanceHits.Length) { BufferOverflows++; return false; }
		for (int i = 0; i < count; i++)
			if (!Excluded(_clearanceHits[i].collider))
				return false;
		return true;
	}

	public bool Standing(Vector3 p) {
		// The capsule's lower sphere reaches down to 0.17 m above p, so the floor under p does not
		// count as an obstruction.
		var count = Physics.OverlapCapsuleNonAlloc(p + Vector3.up * .4f, p + Vector3.up * 1.35f,
			.23f, _standingHits, Mask, QueryTriggerInteraction.Ignore);
		if (count >= _standingHits.Length) { BufferOverflows++; return false; }
		for (int i = 0; i < count; i++)
			if (!Excluded(_standingHits[i])) return false;
		return true;
	}

	public bool Supported(Vector3 p) {
		// The ray starts 0.65 m above p and reaches 0.6 m below it. Only the first hit is tested.
		// It must be a surface with normal.y above 0.55, so a slope steeper than about 57° fails,
		// and it must lie within 0.65 m of p's height.
		return Physics.Raycast(p + Vector3.up * .65f, Vector3.down, out var hit, 1.25f,
			Mask, QueryTriggerInteraction.Ignore) && !Excluded(hit.collider) && hit.normal.y > .55f &&
			Mathf.Abs(hit.point.y - p.y) < .65f;
	}

	public bool Visible(Vector3 a, Vector3 b) => Clear(a + Vector3.up * .65f, b + Vector3.up * .65f, .10f);
}
}
