/*
 * Rechecks recorded traversal proofs against a scan, one step per Tick under the physics work
 * budget. A proof whose jump still holds is bound into the scan's traversal candidates; otherwise
 * its candidate edge is marked unverified and removed.
 */
using System;
using System.Collections.Generic;
namespace DungeonGuide
{
	sealed class ObservedTraversalReplay
	{
		readonly GeometryPhysics _physics;
		readonly JumpEvaluator _jumps;
		ScanResult _scan;
		IEnumerator<object> _work;
		int _count = -1;
		public ObservedTraversalReplay(GeometryPhysics physics) { _physics = physics; _jumps = new JumpEvaluator(physics); }
		public bool Ready { get { return _scan != null && _work == null; } }
		public void Tick(ScanResult scan, List<TraversalProof> proofs)
		{
			// A new scan object or a changed proof count restarts the replay from the first proof.
			if (!ReferenceEquals(_scan, scan) || _count != proofs.Count) { Reset(); _scan = scan; _count = proofs.Count; _work = Replay(scan, proofs).GetEnumerator(); }
			Advance();
		}
		void Advance()
		{
			if (_work == null) return;
			// The budget is only resumed while the replay runs, and it is paused in finally even
			// if a step throws.
			FrameWorkBudget budget = _physics.Work; budget.BeginFrame(); budget.Resume();
			try { if (!_work.MoveNext()) { _work.Dispose(); _work = null; } } finally { budget.Pause(); }
		}
		IEnumerable<object> Replay(ScanResult scan, List<TraversalProof> proofs)
		{
			for (int i = 0; i < proofs.Count; i++)
			{
				while (!_physics.Work.TryStartWork()) { yield return null; _physics.Work.BeginFrame(); }
				foreach (object step in Rebind(scan, proofs[i])) yield return step;
			}
			RemoveDuplicates(proofs);
			// Recording the count after duplicates are removed keeps the shorter list from
			// restarting the replay on the next Tick.
			_count = proofs.Count;
		}
		IEnumerable<object> Rebind(ScanResult scan, TraversalProof proof)
		{
			int from = TraversalEndpointLocator.Find(scan, proof.from), to = TraversalEndpointLocator.Find(scan, proof.to);
			// Proofs whose endpoints are not found, or that land on the same node, change nothing.
			if (from < 0 || to < 0) yield break;
			if (from == to) yield break;
			bool clear = false;
			foreach (object step in _jumps.Observed(UnityPoints.V(scan.Graph.Nodes[from].Position), UnityPoints.V(scan.Graph.Nodes[to].Position), _physics.Work, value => clear = value))
				yield return step;
			PublishResult(scan, proof, from, to, clear);
		}
		static void PublishResult(ScanResult scan, TraversalProof proof, int from, int to, bool clear)
		{
			if (clear) { ObservedTraversalBinding.Bind(scan.Graph, scan.TraversalCandidates, proof, from, to); return; }
			(string, string) key = (scan.Graph.Nodes[from].Key, scan.Graph.Nodes[to].Key);
			if (scan.TraversalCandidates.TryGetValue(key, out NavEdge edge)) edge.Verified = false;
			scan.TraversalCandidates.Remove(key);
		}
		static void RemoveDuplicates(List<TraversalProof> proofs)
		{
			HashSet<(string, string)> seen = new HashSet<(string, string)>();
			// Walking backwards keeps the last proof of each from-to pair; reversed pairs stay
			// distinct.
			for (int i = proofs.Count - 1; i >= 0; i--) if (!seen.Add((Point.Key(proofs[i].from), Point.Key(proofs[i].to)))) proofs.RemoveAt(i);
		}
		public void Reset() { _work?.Dispose(); _work = null; _scan = null; _count = -1; }
	}
}
