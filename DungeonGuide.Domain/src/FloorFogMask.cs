/*
 * Computes fog opacity for every raster cell. Cells owned by explored nodes get a distance from
 * the nearest unexplored or outside cell, capped at a feather width, using a forward pass and a
 * backward pass. Opacity falls from 255 at that edge to 0 once the distance reaches the feather.
 * Build yields once per row so the work can spread over frames.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide
{
    internal sealed class FloorFogMask
    {
        public FloorFogMask(FloorPlanRaster raster)
        {
            Raster = raster;
            Opacity = new byte[raster.Size * raster.Size];
        }
        public FloorPlanRaster Raster { get; }
        public byte[] Opacity { get; }
        public IEnumerable<byte> Build(Exploration exploration)
        {
            // The feather is the number of cells covering 0.4 world units, clamped to 1–8; Span 20
            // and Size 256 give 5.12, which rounds up to 6.
            var feather = Math.Max(1, Math.Min(8, (int)Math.Ceiling(0.4f / Raster.Span * Raster.Size)));
            var distance = new byte[Opacity.Length];
            foreach (var progress in MeasureExploredInterior(exploration, distance, feather)) yield return progress;
            foreach (var progress in ApplyOpacity(distance, feather)) yield return progress;
        }
        private IEnumerable<byte> MeasureExploredInterior(Exploration exploration, byte[] distance, int feather)
        {
            var size = Raster.Size;
            for (var y = 0; y < size; y++)
            {
                yield return 0;
                for (var x = 0; x < size; x++)
                {
                    var i = y * size + x;
                    // Owners stores node index plus one, so 0 means no owner.
                    var owner = Raster.Owners[i] - 1;
                    if (owner < 0 || !exploration.Has(Raster.Graph.Nodes[owner])) continue;
                    // The forward pass takes the left and top neighbours, and cells beyond the
                    // border count as 0, so explored cells on the edge get 1. Unexplored cells
                    // stay 0.
                    distance[i] = (byte)Math.Min(feather, Math.Min(x > 0 ? distance[i - 1] : 0, y > 0 ? distance[i - size] : 0) + 1);
                }
            }
        }
        private IEnumerable<byte> ApplyOpacity(byte[] distance, int feather)
        {
            var size = Raster.Size;
            for (var y = size - 1; y >= 0; y--)
            {
                yield return 0;
                for (var x = size - 1; x >= 0; x--)
                {
                    var i = y * size + x;
                    // The backward pass lowers each explored cell using its right and bottom
                    // neighbours, completing a city-block distance.
                    if (distance[i] > 0)
                        distance[i] = (byte)Math.Min(distance[i],
                            Math.Min(x + 1 < size ? distance[i + 1] : 0,
                                     y + 1 < size ? distance[i + size] : 0) + 1);
                    // With feather 4, distance 2 gives 255 - 510/4 = 255 - 127 = 128, while
                    // distance 0 stays fully fogged at 255.
                    Opacity[i] = (byte)(255 - distance[i] * 255 / feather);
                }
            }
        }
        /// <summary>
        /// Points outside the raster are not visible; a cell counts as visible when its opacity is
        /// below 255.
        /// </summary>
        public bool Visible(Point point)
        {
            var x = (int)Math.Floor(Raster.X(point.x));
            var y = (int)Math.Floor(Raster.Y(point.z));
            return x >= 0 && y >= 0 && x < Raster.Size && y < Raster.Size && Opacity[y * Raster.Size + x] < 255;
        }
    }
}
