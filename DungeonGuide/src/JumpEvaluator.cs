/*
 * Decides whether a jump between two points can be made, as enumerables that yield whenever the
 * frame's work budget is spent and report the answer once through complete. Candidate requires the
 * rise and horizontal gap to be in range, while Observed instead requires support under both ends.
 * Both then need standing room at the landing and a clear arc.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace DungeonGuide
{
	sealed class JumpEvaluator
	{
		readonly GeometryPhysics _physics;
		public JumpEvaluator(GeometryPhysics physics) { _physics = physics; }
		public IEnumerable<object> Candidate(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			if (!WithinRange(start, end)) complete(false);
			else foreach (object step in CheckLandingAndArc(start, end, work, complete)) yield return step;
		}
		public IEnumerable<object> Observed(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			bool supported = false;
			foreach (object step in CheckObservedSupport(start, end, work, valid => supported = valid)) yield return step;
			if (!supported) complete(false);
			else foreach (object step in CheckLandingAndArc(start, end, work, complete)) yield return step;
		}
		IEnumerable<object> CheckObservedSupport(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			foreach (Vector3 point in new[] { start, end })
			{
				// Each physics query waits for the budget, calling BeginFrame after the yield
				// before it retries.
				while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
				if (!_physics.Supported(point)) { complete(false); yield break; }
			}
			complete(true);
		}
		static bool WithinRange(Vector3 start, Vector3 end)
		{
			// The horizontal gap is measured in the XZ plane; vertical is positive when the
			// landing is higher.
			float horizontal = new Vector2(start.x - end.x, start.z - end.z).magnitude, vertical = end.y - start.y;
			return JumpCandidateGeometry.WithinRange(horizontal, vertical);
		}
		IEnumerable<object> CheckLandingAndArc(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
			if (!_physics.Standing(end)) { complete(false); yield break; }
			foreach (object step in TraceArc(start, end, work, complete)) yield return step;
		}
		IEnumerable<object> TraceArc(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			// The arc starts 0.8 above the start and runs through 12 points; the sixth, at
			// progress 0.5, is the midpoint lifted by ArcLift(0.5). Any blocked segment fails the
			// jump.
			Vector3 previous = start + Vector3.up * .8f;
			for (int i = 1; i <= 12; i++)
			{
				while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
				Vector3 next = ArcPoint(start, end, i / 12f);
				if (!_physics.Clear(previous, next, .23f)) { complete(false); yield break; }
				previous = next;
			}
			complete(true);
		}
		static Vector3 ArcPoint(Vector3 start, Vector3 end, float progress) { return Vector3.Lerp(start, end, progress) + Vector3.up * JumpCandidateGeometry.ArcLift(progress); }
	}
}
