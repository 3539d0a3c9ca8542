/*
 * Converts between Unity vectors and Point, and builds an id from a position rounded to tenths:
 * (1.23, 0, -4.56) gives 12_0_-46.
 */
using BepInEx;
using UnityEngine;

namespace DungeonGuide;

internal static class UnityPoints
{
    public static Point P(Vector3 v) => new(v.x, v.y, v.z);
    public static Vector3 V(Point p) => new(p.x, p.y, p.z);

    public static string PositionId(Vector3 v) =>
        Mathf.RoundToInt(v.x * 10f) + "_" +
        Mathf.RoundToInt(v.y * 10f) + "_" +
        Mathf.RoundToInt(v.z * 10f);
}
