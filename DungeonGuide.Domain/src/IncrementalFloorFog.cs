/*
 * Keeps an opacity mask over a floor raster in which explored pixels fade in across a feather
 * width and everything else stays opaque. Initialize records, for each node key, the 32-pixel
 * tiles its owned pixels can affect. Observe turns exploration changes into a deduplicated queue
 * of dirty tiles, which callers drain with TryTake, enumerating Update for each tile taken. Update
 * recomputes a capped city-block distance from unexplored pixels over the tile plus a margin, and
 * writes opacity only inside the tile. Each enumerator yields once per row so the work can be
 * spread across frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGuide
{
    /// <summary>Maintains a full floor fog mask by repainting only dirty visible tiles.</summary>
    internal sealed class IncrementalFloorFog
    {
        internal const int TileSize = 32;
        private readonly FloorPlanRaster _raster;
        private readonly int _columns;
        private readonly int _feather;
        /// <summary>
        /// Tiles each node key can touch, including neighbouring tiles within the feather distance.
        /// </summary>
        private readonly Dictionary<string, HashSet<int>> _tiles =
            new Dictionary<string, HashSet<int>>();
        private readonly Queue<int> _dirty = new Queue<int>();
        /// <summary>
        /// Mirrors _dirty so that a tile already waiting is not queued twice.
        /// </summary>
        private readonly HashSet<int> _queued = new HashSet<int>();
        private int _cursor;
        private int _generation = -1;

        public IncrementalFloorFog(FloorPlanRaster raster)
        {
            _raster = raster;
            // Tiles per side, rounded up: a 100-pixel raster gives 4 columns, the last only partly
            // filled.
            _columns = (raster.Size + TileSize - 1) / TileSize;
            // Fade width of about 0.4 world units, kept between 1 and 8 pixels.
            _feather = Math.Max(1, Math.Min(8, (int)Math.Ceiling(0.4f / raster.Span * raster.Size)));
            Fog = new FloorFogMask(raster);
            // Everything starts fully opaque until its tile is repainted.
            for (int i = 0; i < Fog.Opacity.Length; i++) Fog.Opacity[i] = 255;
        }

        public FloorFogMask Fog { get; }

        public IEnumerable<byte> Initialize()
        {
            for (int y = 0; y < _raster.Size; y++)
            {
                yield return 0;
                for (int x = 0; x < _raster.Size; x++)
                {
                    // Owners holds the node index plus one, so 0 marks a pixel with no node.
                    int owner = _raster.Owners[y * _raster.Size + x] - 1;
                    if (owner < 0) continue;
                    string key = _raster.Graph.Nodes[owner].Key;
                    if (!_tiles.TryGetValue(key, out HashSet<int> set))
                    {
                        set = new HashSet<int>();
                        _tiles.Add(key, set);
                    }
                    // Covers the tiles overlapping the feather square around the pixel, clamped to
                    // the raster. A pixel at x 30 with feather 4 spans x 26 to 34, which touches
                    // tiles 0 and 1.
                    for (int row = Math.Max(0, y - _feather) / TileSize;
                         row <= Math.Min(_raster.Size - 1, y + _feather) / TileSize; row++)
                    for (int column = Math.Max(0, x - _feather) / TileSize;
                         column <= Math.Min(_raster.Size - 1, x + _feather) / TileSize; column++)
                        set.Add(row * _columns + column);
                }
            }
        }

        public void Observe(Exploration exploration)
        {
            // A new generation restarts the change cursor and queues every tile, since earlier
            // changes no longer describe the state.
            if (_generation != exploration.Generation)
            {
                _generation = exploration.Generation;
                _cursor = 0;
                InvalidateAll();
            }
            // Reads only the changes appended since the last call.
            while (_cursor < exploration.Changes.Count)
            {
                string key = exploration.Changes[_cursor++].Key;
                if (_tiles.TryGetValue(key, out HashSet<int> tiles))
                    foreach (int tile in tiles) Queue(tile);
            }
        }

        public void InvalidateAll()
        {
            for (int i = 0; i < _columns * _columns; i++) Queue(i);
        }

        public bool TryTake(out int tile)
        {
            if (_dirty.Count == 0) { tile = -1; return false; }
            tile = _dirty.Dequeue();
            // Removing the tile from _queued lets a later change queue it again.
            _queued.Remove(tile);
            return true;
        }

        public IEnumerable<byte> Update(int tile, Exploration exploration)
        {
            var region = new FogTileRegion(_raster.Size, tile, TileSize, _feather);
            var distance = new byte[region.Stride * region.Rows];
            foreach (byte step in MeasureInterior(region, exploration, distance)) yield return step;
            foreach (byte step in ApplyOpacity(region, distance)) yield return step;
        }

        private IEnumerable<byte> MeasureInterior(FogTileRegion region, Exploration exploration,
                                                  byte[] distance)
        {
            for (int y = 0; y < region.Rows; y++)
            {
                yield return 0;
                for (int x = 0; x < region.Stride; x++)
                    MeasurePixel(region, exploration, distance, x, y);
            }
        }
        private void MeasurePixel(FogTileRegion region, Exploration exploration,
                                  byte[] distance, int x, int y)
        {
            int rasterX = region.WorldX(x);
            int rasterY = region.WorldY(y);
            if (rasterX < 0 || rasterY < 0 || rasterX >= _raster.Size ||
                rasterY >= _raster.Size) return;
            int owner = _raster.Owners[rasterY * _raster.Size + rasterX] - 1;
            if (owner < 0 || !exploration.Has(_raster.Graph.Nodes[owner])) return;
            int index = y * region.Stride + x;
            int left = x <= 0 ? 0 : distance[index - 1];
            int up = y <= 0 ? 0 : distance[index - region.Stride];
            // Forward pass: distance grows by one from the left or upper neighbour and is capped
            // at the feather. Unexplored pixels, pixels outside the raster and the region's own
            // edge all count as 0.
            distance[index] = (byte)Math.Min(_feather, Math.Min(left, up) + 1);
        }
        private IEnumerable<byte> ApplyOpacity(FogTileRegion region, byte[] distance)
        {
            // Runs bottom-right to top-left, so right and lower neighbours are final before a
            // pixel is refined and published.
            for (int y = region.Rows - 1; y >= 0; y--)
            {
                yield return 0;
                for (int x = region.Stride - 1; x >= 0; x--)
                {
                    RefineDistance(region, distance, x, y);
                    PublishOpacity(region, distance[y * region.Stride + x],
                                   x, y);
                }
            }
        }
        private static void RefineDistance(FogTileRegion region, byte[] distance,
                                           int x, int y)
        {
            int index = y * region.Stride + x;
            if (distance[index] == 0) return;
            int right = x + 1 >= region.Stride ? 0 : distance[index + 1];
            int down = y + 1 >= region.Rows ? 0 : distance[index + region.Stride];
            distance[index] = (byte)Math.Min(distance[index], Math.Min(right, down) + 1);
        }
        private void PublishOpacity(FogTileRegion region, byte distance, int x, int y)
        {
            if (!region.ContainsInterior(x, y)) return;
            // Distance 0 gives 255 and the full feather distance gives 0; with feather 4, a
            // distance of 1 gives 255 minus 63, or 192.
            Fog.Opacity[region.WorldY(y) * _raster.Size + region.WorldX(x)] =
                (byte)(255 - distance * 255 / _feather);
        }

        /// <summary>
        /// Queues only the tiles recorded for one node key; a key Initialize never saw queues
        /// nothing.
        /// </summary>
        public void Invalidate(string key)
        {
            if (_tiles.TryGetValue(key, out HashSet<int> tiles))
                foreach (int tile in tiles) Queue(tile);
        }
        private void Queue(int tile)
        {
            if (_queued.Add(tile)) _dirty.Enqueue(tile);
        }
    }
}
