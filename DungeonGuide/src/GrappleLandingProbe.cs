/*
 * Tests as a coroutine whether a grapple shot from a ground point can carry the player to a
 * landing point, waiting for physics budget before each query. The checks are range, then standing
 * room and footing at the landing, then clear body and shot paths. Next, a ray must hit an
 * attachable surface near the landing, and last the sampled flight arc must be clear. complete
 * receives the anchor or null.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DungeonGuide {
internal sealed class GrappleLandingProbe(GeometryPhysics physics) {
	private readonly GeometryPhysics _physics = physics;
	public IEnumerable<object> Check(Vector3 from, Vector3 landing,
		GrappleEquipment hook, System.Action<Vector3?> complete) {
		var eye = hook.ShotOrigin(from, landing);
		var body = from + Vector3.up * 1.2f;
		var arrival = landing + Vector3.up * 1.2f;
		// Range is measured in a straight line from the shot origin to 1.2 m above the landing,
		// not along the arc.
		if (Vector3.Distance(eye, arrival) > hook.Range) { complete(null); yield break; }
		bool supported = false;
		// Results come back through callbacks because iterator methods cannot have out parameters.
		foreach (var step in CheckLanding(landing, result => supported = result)) yield return step;
		if (!supported) { complete(null); yield break; }
		bool clear = false;
		foreach (var step in CheckApproach(body, eye, arrival, hook.Radius,
			result => clear = result)) yield return step;
		if (!clear) { complete(null); yield break; }
		foreach (var step in FindAnchor(eye, arrival, hook, complete)) yield return step;
	}
	private IEnumerable<object> CheckLanding(Vector3 landing, System.Action<bool> complete) {
		foreach (var step in Reserve()) yield return step;
		if (!_physics.Standing(landing)) { complete(false); yield break; }
		foreach (var step in Reserve()) yield return step;
		complete(_physics.Supported(landing));
	}

	private IEnumerable<object> CheckApproach(Vector3 body, Vector3 eye, Vector3 arrival,
		float shotRadius, System.Action<bool> complete) {
		foreach (var step in Reserve()) yield return step;
		// The body path uses a fixed 0.30 m sphere, while the shot path uses the projectile's
		// radius.
		if (!_physics.Clear(body, arrival, .30f)) { complete(false); yield break; }
		foreach (var step in Reserve()) yield return step;
		complete(_physics.Clear(body, eye, shotRadius));
	}

	private IEnumerable<object> FindAnchor(Vector3 eye, Vector3 arrival, GrappleEquipment hook, System.Action<Vector3?> complete) {
		foreach (var step in Reserve()) yield return step;
		var direction = arrival - eye;
		// The ray runs up to 4 m past arrival, capped at hook range. The first hit must be within
		// 4 m of arrival and no more than 0.1 m short of it, so any surface between shooter and
		// landing rejects the shot.
		float span = Mathf.Min(hook.Range, direction.magnitude + 4);
		if (direction.sqrMagnitude > .01f && Physics.Raycast(eye, direction.normalized,
			out var hit, span, _physics.Mask, QueryTriggerInteraction.Ignore) &&
			CanAttach(hit.collider, hook) && Vector3.Distance(hit.point, arrival) <= 4 &&
			hit.distance >= direction.magnitude - .1f)
			foreach (var step in CheckShot(eye, hit.point, hook, complete)) yield return step;
		else complete(null);
	}

	private static bool CanAttach(Collider collider, GrappleEquipment hook) =>
		collider && !collider.attachedRigidbody &&
		!collider.GetComponentInParent<Door>() &&
		!collider.GetComponentInParent<Character>() &&
		!collider.GetComponentInParent<GrapplingBlocker>() &&
		hook.Attachment.CanAttach(collider.gameObject);

	/// <summary>
	/// When the budget refuses work, the iterator yields and calls BeginFrame on resumption before
	/// asking again.
	/// </summary>
	private IEnumerable<object> Reserve() {
		while (!_physics.Work.TryStartWork()) { yield return null;
			_physics.Work.BeginFrame(); }
	}

	private IEnumerable<object> CheckShot(Vector3 origin, Vector3 anchor,
		GrappleEquipment hook, System.Action<Vector3?> complete) {
		if (!GrappleShot.TryCreate(UnityPoints.P(anchor - origin), hook.Speed, hook.Gravity,
			hook.Lifetime, out var shot)) { complete(null); yield break; }
		// The arc is sampled at two segments per metre of straight distance, with at least 8, so
		// 10 m gives 20 segments.
		int steps = Mathf.Max(8, Mathf.CeilToInt(Vector3.Distance(origin, anchor) * 2));
		var previous = origin;
		for (int step = 1; step <= steps; step++) {
			foreach (var wait in Reserve()) yield return wait;
			var point = origin + UnityPoints.V(shot.At((float)step / steps));
			// The last segment stops hook radius plus 0.1 m short of the anchor, so the anchor's
			// own surface is not cast against.
			if (step == steps) {
				var segment = point - previous;
				point -= segment.normalized * (hook.Radius + .1f);
			}
			if (!_physics.Clear(previous, point, hook.Radius))
				{ complete(null); yield break; }
			previous = point;
		}
		complete(anchor);
	}
}
}
