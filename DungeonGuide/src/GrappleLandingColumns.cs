/*
 * Yields grid cells in square rings around the origin's cell, nearest rings first, without
 * clamping to any bounds and with each corner yielded once.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DungeonGuide {
internal static class GrappleLandingColumns {
	public static IEnumerable<(int X, int Z)> Nearby(Vector3 origin,
		float range, float spacing) {
		int x = Mathf.RoundToInt(origin.x / spacing);
		int z = Mathf.RoundToInt(origin.z / spacing);
		// For example, range 10 with spacing 2 gives 5 rings, an 11×11 block.
		int radius = Mathf.CeilToInt(range / spacing);
		yield return (x, z);
		for (int ring = 1; ring <= radius; ring++) {
			for (int dx = -ring; dx <= ring; dx++) {
				yield return (x + dx, z - ring);
				yield return (x + dx, z + ring);
			}
			for (int dz = -ring + 1; dz < ring; dz++) {
				yield return (x - ring, z + dz);
				yield return (x + ring, z + dz);
			}
		}
	}
}
}
