/*
 * Computes a square viewport that frames the nodes of one floor with a small margin. The viewport
 * is expressed in fractions of a map of side span centered on a given point.
 */
using System;

namespace DungeonGuide
{
    /// <summary>
    /// X and Y are the minimum corner and Size is the side, each as a fraction of the map from 0 to
    /// 1.
    /// </summary>
    public struct MapViewport
    {
        public float X;
        public float Y;
        public float Size;

        public MapViewport(float x, float y, float size) { X = x; Y = y; Size = size; }
    }

    /// <summary>Centers the current view within the dungeon's occupied horizontal extent.</summary>
    public sealed class MapExtentFitter
    {
        /// <summary>Chooses a bounded viewport from graph geometry on the requested floor.</summary>
        public MapViewport Fit(NavGraph graph, int floor, Point center, float span)
        {
            if (span <= 0) return new MapViewport(0, 0, 1);
            (float min_x, float max_x, float min_z, float max_z) = FindBounds(graph, floor);
            // Still being MaxValue means no node is on the requested floor, so the full map is
            // shown.
            if (min_x == float.MaxValue) return new MapViewport(0, 0, 1);
            return ProjectBounds((min_x, max_x, min_z, max_z), center, span);
        }
        private static (float, float, float, float) FindBounds(NavGraph graph, int floor)
        {
            float minX = float.MaxValue, maxX = float.MinValue;
            float minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (NavNode node in graph.Nodes)
            {
                if (node.Floor != floor) continue;
                minX = Math.Min(minX, node.Position.x); maxX = Math.Max(maxX, node.Position.x);
                minZ = Math.Min(minZ, node.Position.z); maxZ = Math.Max(maxZ, node.Position.z);
            }
            return (minX, maxX, minZ, maxZ);
        }

        private static MapViewport ProjectBounds((float min_x, float max_x, float min_z,
                                               float max_z) bounds, Point center, float span)
        {
            (float min_x, float max_x, float min_z, float max_z) = bounds;
            // The larger extent plus a 4-unit margin, divided by the span and clamped between 0.12
            // and 1. A 20 by 10 extent on span 100 gives 0.24.
            float size = Math.Max(0.12f, Math.Min(1, (Math.Max(max_x - min_x,
                               max_z - min_z) + 4) / span));
            // Centers on the bounds' midpoint relative to the map center. A midpoint 10 units east
            // on span 100 with size 0.24 gives 0.1 plus 0.5 minus 0.12, or 0.48, before clamping
            // keeps the viewport inside the map.
            float x = ((min_x + max_x) * 0.5f - center.x) / span + 0.5f - size * 0.5f;
            float y = ((min_z + max_z) * 0.5f - center.z) / span + 0.5f - size * 0.5f;
            return new MapViewport(Math.Max(0, Math.Min(1 - size, x)),
                                   Math.Max(0, Math.Min(1 - size, y)), size);
        }
    }
}
