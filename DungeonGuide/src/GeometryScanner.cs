/*
 * Scans a dungeon area as a coroutine in three stages. Columns are sampled outward from the
 * player, then a pair-analysis job is polled each frame, then the linker connects passages, and
 * complete receives the ScanResult. The caller brackets each resumption with BeginSlice and
 * EndSlice, which start, resume and pause the shared physics budget. Phase, ProcessedColumns and
 * SampledNodes report progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DungeonGuide {

internal sealed class GeometryScanner {
	private readonly GeometryPhysics _physics;
	private readonly ScanColumnSampler _sampler;
	private readonly ScanPassageLinker _linker;
	private FrameWorkBudget _work;
	private ScanPairAnalysisJob _pairAnalysis;

	public GeometryScanPhase Phase { get; private set; }
	public int ProcessedColumns { get; private set; }
	public int SampledNodes { get; private set; }
	public long WorkSteps => _work?.TotalSteps ?? 0;

	public GeometryScanner(GeometryPhysics physics,
		PassageEvaluator passages, JumpEvaluator jumps) {
		_physics = physics;
		_sampler = new ScanColumnSampler(physics);
		_linker = new ScanPassageLinker(passages,
			new ScanGapLinker(physics, passages, jumps));
	}

	public IEnumerator Scan(DungeonArea area, float spacing, int limit,
		int stepsPerFrame, float millisecondsPerFrame,
		System.Action<ScanResult> complete, bool sampleOnly = false) {
		ResetProgress();
		// Yields once before configuring the budget, so real work starts on a later resumption.
		yield return null;
		_physics.ConfigureBudget(stepsPerFrame, millisecondsPerFrame);
		var work = _physics.Work;
		_work = work;
		// Any change in the overflow counter by the end means some query lost hits, so the result
		// is marked truncated.
		long overflowRevision = _physics.BufferOverflows;
		var result = new ScanResult { Spacing = spacing };
		foreach (var step in SampleColumns(area, result, limit, work)) yield return step;
		// With sampleOnly, the result keeps only the sampled nodes and columns, with no pairs or
		// links.
		if (sampleOnly) {
			result.Truncated |= _physics.BufferOverflows != overflowRevision;
			Phase = GeometryScanPhase.Complete;
			complete(result);
			yield break;
		}
		Phase = GeometryScanPhase.PairSelection;
		// If the coroutine is disposed while waiting, the finally clears the reference used by
		// CancelAnalysis and the using block disposes the job.
		using (var analysis = new ScanPairAnalysisJob(result.Graph,
			result.Columns)) {
			_pairAnalysis = analysis;
			try {
				while (true) {
					if (analysis.TryComplete(out var pairs)) { result.Pairs = pairs; break; }
					yield return null;
				}
			} finally { _pairAnalysis = null; }
		}
		Phase = GeometryScanPhase.Linking;
		foreach (var step in _linker.Link(result, work)) yield return step;
		// Pairs are cleared once linking has used them, so the completed result carries no pair
		// list.
		result.Pairs = null;
		result.Truncated |= _physics.BufferOverflows != overflowRevision;
		Phase = GeometryScanPhase.Complete;
		complete(result);
	}

	public void BeginSlice() { _physics.Work.BeginFrame(); _physics.Work.Resume(); }
	public void EndSlice() => _physics.Work.Pause();
	public void CancelAnalysis() => _pairAnalysis?.Dispose();

	private void ResetProgress() {
		Phase = GeometryScanPhase.Sampling;
		ProcessedColumns = 0;
		SampledNodes = 0;
		_work = null;
	}
	private IEnumerable<object> SampleColumns(DungeonArea area, ScanResult result,
		int limit, FrameWorkBudget work) {
		int count = 0;
		foreach (var column in ColumnsWithin(area.Bounds, result.Spacing)) {
			// The limit is checked before each column. A single column can push the node count
			// past 100000, and the next column then stops the scan. A grid with exactly limit
			// columns finishes without being truncated.
			if (count++ >= limit || result.Graph.Nodes.Count >= 100000) {
				result.Truncated = true;
				break;
			}
			foreach (var step in _sampler.Sample(area, result, column.X, column.Z, work))
				yield return step;
			ProcessedColumns++;
			SampledNodes = result.Graph.Nodes.Count;
		}
	}

	/// <summary>
	/// Yields the grid cells covering the bounds in square rings around the player's cell, or
	/// around the bounds centre when there is no local player. Nearer columns are sampled first, so
	/// a truncated scan keeps those closest to the player. The radius is the largest distance to
	/// any edge, so the rings cover the whole rectangle. For example, x0=0, x1=4 and cx=1 give 3 on
	/// the x axis. Ring cells outside the rectangle are skipped.
	/// </summary>
	private static IEnumerable<(int X, int Z)> ColumnsWithin(Bounds bounds, float spacing) {
		int x0 = Mathf.FloorToInt(bounds.min.x / spacing);
		int x1 = Mathf.CeilToInt(bounds.max.x / spacing);
		int z0 = Mathf.FloorToInt(bounds.min.z / spacing);
		int z1 = Mathf.CeilToInt(bounds.max.z / spacing);
		var player = Player.m_localPlayer;
		var origin = player ? player.transform.position : bounds.center;
		int cx = Mathf.Clamp(Mathf.RoundToInt(origin.x / spacing), x0, x1);
		int cz = Mathf.Clamp(Mathf.RoundToInt(origin.z / spacing), z0, z1);
		int radius = Mathf.Max(Mathf.Max(cx - x0, x1 - cx), Mathf.Max(cz - z0, z1 - cz));
		yield return (cx, cz);
		for (int ring = 1; ring <= radius; ring++) {
			// The top and bottom rows include the corners, and the side loop stops one short of
			// each end, so corners are not yielded twice.
			for (int dx = -ring; dx <= ring; dx++) {
				if (cx + dx < x0 || cx + dx > x1) continue;
				if (cz - ring >= z0) yield return (cx + dx, cz - ring);
				if (cz + ring <= z1) yield return (cx + dx, cz + ring);
			}
			for (int dz = -ring + 1; dz < ring; dz++) {
				if (cz + dz < z0 || cz + dz > z1) continue;
				if (cx - ring >= x0) yield return (cx - ring, cz + dz);
				if (cx + ring <= x1) yield return (cx + ring, cz + dz);
			}
		}
	}
}
}
