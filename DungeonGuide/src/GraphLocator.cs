/*
 * Snaps a world position to a graph node. Nodes in nearby grid columns are tested for distance,
 * height difference and line of sight, and the closest node that passes is returned, or -1 if none
 * does.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DungeonGuide {
internal sealed class GraphLocator(GeometryPhysics physics) {
	private readonly GeometryPhysics _physics = physics;
	public int Snap(ScanResult scan, Vector3 position, float max = 3.2f, int floor = -1) {
		if (scan == null) return -1;
		// bestDistance starts at max and shrinks with each accepted node, so each later candidate
		// must be strictly closer.
		int best = -1; float bestDistance = max;
		foreach (int node in NearbyNodes(scan, position, max)) {
			if (floor >= 0 && scan.Graph.Nodes[node].Floor != floor) continue;
			var sample = UnityPoints.V(scan.Graph.Nodes[node].Position);
			if (!TryReachableDistance(position, sample, bestDistance, out var distance)) continue;
			bestDistance = distance; best = node;
		}
		return best;
	}

	private static IEnumerable<int> NearbyNodes(ScanResult scan, Vector3 position, float distance) {
		int x = Mathf.RoundToInt(position.x / scan.Spacing), z = Mathf.RoundToInt(position.z / scan.Spacing);
		// For example, max 3.2 with spacing 1 gives radius 4, a 9×9 block of columns.
		int radius = Mathf.CeilToInt(distance / scan.Spacing);
		for (int dx = -radius; dx <= radius; dx++)
			for (int dz = -radius; dz <= radius; dz++)
				if (scan.Columns.TryGetValue((x + dx, z + dz), out var nodes))
					foreach (int node in nodes) yield return node;
	}

	private bool TryReachableDistance(Vector3 origin, Vector3 sample, float limit,
		out float distance) {
		distance = Vector3.Distance(origin, sample);
		// The physics cast runs last, only for candidates that are already closer and within 1.8 m
		// of height.
		return distance < limit && Mathf.Abs(origin.y - sample.y) < 1.8f && _physics.Visible(origin, sample);
	}
}
}
