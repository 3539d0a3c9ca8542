/*
 * Paints a floor image on the CPU in small resumable steps. The constructor queues an
 * initialization job that prepares the fog, then precomputes terrain and cloud colours row by row.
 * After that, each Tick feeds exploration and visit changes into the incremental fog, which marks
 * tiles dirty. Each budget unit advances one step of the current job, and when a job ends the next
 * dirty tile is taken and repainted into both the fogged and revealed buffers. A tile's pixels and
 * fog opacity are published together, and the textures are applied only once every tile has been
 * uploaded, which sets Ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// A cached floor image and its fog mask, painted tile by tile on the CPU.
/// Uploaded tiles are applied together once all initial tiles are complete.
/// </summary>
internal sealed class FloorSurfaceRenderer : IDisposable
{
    private readonly FloorPlanRaster _raster;
    private readonly IncrementalFloorFog _fog;
    private readonly FloorFogMask _publishedFog;
    private readonly FloorSurfaceImages _images;
    private Color32[] _tilePixels, _fullPixels;
    private readonly Color32[] _terrain;
    private readonly Color32[] _cloud;
    private readonly HashSet<int> _completed = new();
    private IEnumerator<byte> _job;
    private bool _indexed, _uploaded, _initialTilesComplete;
    private int _visitsGeneration = -1, _visitCursor, _changeCursor;
    private long _oldestChange;
    private float _nextDiagnostic;

    public FloorSurfaceRenderer(FloorPlanRaster raster)
    {
        _raster = raster;
        _fog = new IncrementalFloorFog(raster);
        _publishedFog = new FloorFogMask(raster);
        // The published mask starts as a copy of the working opacity, so Fog reads a complete mask
        // before any tile is painted.
        Array.Copy(_fog.Fog.Opacity, _publishedFog.Opacity, _publishedFog.Opacity.Length);
        _terrain = new Color32[raster.Size * raster.Size];
        _images = new FloorSurfaceImages(raster.Size);
        _cloud = new Color32[_terrain.Length];
        _job = Initialize().GetEnumerator();
    }

    public Texture2D Texture => _images.Texture;
    public bool Ready { get; private set; }
    public FloorFogMask Fog => _publishedFog;

    public void Tick(Exploration exploration, Exploration visits, bool reveal,
        FrameWorkBudget budget)
    {
        SetMode(reveal);
        // State is observed only after ObserveInitialIndex has run, which happens once the
        // initialization job is exhausted.
        if (_indexed)
            ObserveState(exploration, visits);
        AdvanceWork(exploration, visits, budget);
        PublishChanges();
    }

    public void SetMode(bool reveal) => _images.SetMode(reveal);

    private void ObserveState(Exploration exploration, Exploration visits)
    {
        _fog.Observe(exploration);
        ObserveLatency(exploration);
        if (_visitsGeneration != visits.Generation)
        {
            // Re-visits can change an existing tile's color, so retain the
            // finished image and correct the whole small space lazily.
            _fog.InvalidateAll();
            _visitsGeneration = visits.Generation;
            _visitCursor = 0;
        }
        while (_visitCursor < visits.Changes.Count)
            _fog.Invalidate(visits.Changes[_visitCursor++].Key);
    }

    private void AdvanceWork(Exploration exploration, Exploration visits, FrameWorkBudget budget)
    {
        // Each unit either steps the current job or, once that is exhausted, takes the next dirty
        // tile; the new job's first step waits for the next unit, and the loop stops when no tile
        // is queued.
        while (budget.TryStartWork())
        {
            if (_job == null || !_job.MoveNext())
            {
                _job?.Dispose();
                _job = null;
                ObserveInitialIndex(exploration);
                if (!_fog.TryTake(out var tile))
                    break;
                _job = UpdateTile(tile, exploration, visits).GetEnumerator();
            }
        }
    }

    private void ObserveInitialIndex(Exploration exploration)
    {
        if (_indexed)
            return;
        _indexed = true;
        _fog.Observe(exploration);
        ObserveLatency(exploration);
    }

    private void PublishChanges()
    {
        // Tiles uploaded before every initial tile exists stay unapplied; the first apply happens
        // once the completed set reaches the tile count.
        if (!_uploaded || !_initialTilesComplete)
            return;
        _images.ApplyChanges();
        Ready = true;
        _uploaded = false;
        // Latency is logged only when no tile job is pending, and at most every five seconds; the
        // timestamp is cleared whenever work drains, even if logging was throttled.
        if (_job == null && _oldestChange != 0 && Time.unscaledTime >= _nextDiagnostic)
            LogLatency();
        if (_job == null)
            _oldestChange = 0;
    }

    private void LogLatency()
    {
        // Stopwatch ticks are converted to milliseconds: a difference of 20,000 at a frequency of
        // 10,000,000 gives 2.0.
        var ms = (Stopwatch.GetTimestamp() - _oldestChange) * 1000d / Stopwatch.Frequency;
        UnityEngine.Debug.Log("DungeonGuide fog batch published: floor=" +
            _raster.Floor + ", elapsedMilliseconds=" +
            ms.ToString("F1", CultureInfo.InvariantCulture) + ", renderer=CPU");
        _nextDiagnostic = Time.unscaledTime + 5f;
    }

    private void ObserveLatency(Exploration exploration)
    {
        while (_changeCursor < exploration.Changes.Count)
        {
            var change = exploration.Changes[_changeCursor++];
            // Only the first change on this floor after Ready is timestamped, so latency runs from
            // the oldest unpublished change; the cursor consumes every change exactly once.
            if (Ready && change.Floor == _raster.Floor && _oldestChange == 0)
                _oldestChange = change.Timestamp;
        }
    }

    private IEnumerable<byte> Initialize()
    {
        foreach (var step in _fog.Initialize())
            yield return step;
        foreach (var step in PrepareTerrain())
            yield return step;
    }

    private IEnumerable<byte> PrepareTerrain()
    {
        for (var y = 0; y < _raster.Size; y++)
        {
            // Yielding before painting means each row is painted on the following MoveNext, and
            // the last row on the call that ends the job.
            yield return default;
            PaintTerrainRow(y);
        }
    }

    private void PaintTerrainRow(int y)
    {
        for (var x = 0; x < _raster.Size; x++)
        {
            var index = y * _raster.Size + x;
            // An owner of 0 means no node covers the pixel, so it gets the background; covered
            // boundary pixels get the outline, and others get explored floor.
            _terrain[index] = _raster.Owners[index] == 0
                ? MapPalette.TextureBackground
                : _raster.Boundary[index]
                    ? MapPalette.FloorOutline
                    : MapPalette.ExploredFloor;
            _cloud[index] = MapPalette.Cloud(x, y);
        }
    }

    private IEnumerable<byte> UpdateTile(int tile, Exploration exploration, Exploration visits)
    {
        foreach (var step in _fog.Update(tile, exploration))
            yield return step;
        var region = new FogTileRegion(_raster.Size, tile, IncrementalFloorFog.TileSize, 0);
        PrepareTileBuffers(region.Width * region.Height);
        foreach (var step in PaintTile(region, visits))
            yield return step;
        UploadTile(tile, region);
    }

    private IEnumerable<byte> PaintTile(FogTileRegion region, Exploration visits)
    {
        for (var y = 0; y < region.Height; y++)
        {
            yield return default;
            for (var x = 0; x < region.Width; x++)
            {
                var index = (region.Y + y) * _raster.Size + region.X + x;
                WritePixel(index, y * region.Width + x, visits);
            }
        }
    }

    private void PrepareTileBuffers(int count)
    {
        // Buffers are reallocated only when a tile's pixel count differs from the previous tile's.
        if (_tilePixels?.Length != count)
        {
            _tilePixels = new Color32[count];
            _fullPixels = new Color32[count];
        }
    }

    private void WritePixel(int index, int local, Exploration visits)
    {
        // Owners stores a node index plus one, so 0 becomes -1, meaning no node.
        var node = _raster.Owners[index] - 1;
        var visited = node >= 0 && visits.Has(_raster.Graph.Nodes[node]);
        var floor = node >= 0 && !_raster.Boundary[index];
        // The revealed image uses the visited colour for visited interior pixels and scanned floor
        // for unvisited ones. The fogged image blends toward cloud by opacity: 255 gives pure
        // cloud, 0 the plain colour, and 128 about half.
        var color = floor && visited ? MapPalette.VisitedRoom : _terrain[index];
        _fullPixels[local] = floor && !visited ? MapPalette.ScannedFloor : color;
        _tilePixels[local] = Color32.Lerp(color, _cloud[index],
            _fog.Fog.Opacity[index] / 255f);
    }

    private void UploadTile(int tile, FogTileRegion region)
    {
        _images.UploadTile(region, _tilePixels, _fullPixels);
        // This copy makes the newly formed pixels and their opacity arrive in
        // the same frame as an atomic unit.
        PublishFog(region);
        _uploaded = true;

        _completed.Add(tile);
        // The set ignores repeat uploads of a tile, and the or-assignment keeps the flag set once
        // every tile has been counted.
        _initialTilesComplete |= _completed.Count >= region.TotalTiles;
    }

    private void PublishFog(FogTileRegion region)
    {
        for (var y = 0; y < region.Height; y++)
        {
            var index = (region.Y + y) * _raster.Size + region.X;
            Array.Copy(_fog.Fog.Opacity, index, _publishedFog.Opacity, index, region.Width);
        }
    }

    public void Dispose()
    {
        _job?.Dispose();
        _images.Dispose();
    }
}
