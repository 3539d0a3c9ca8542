/*
 * Holds two same-sized RGBA textures for a floor, one with fog painted over it and one fully
 * revealed, and hands out whichever the current mode selects. A tile is always written into both
 * with SetPixels32. Nothing reaches the GPU until ApplyChanges uploads both textures without
 * mipmaps.
 */
using System;
using UnityEngine;

namespace DungeonGuide;

/// <summary>Owns the fogged and revealed textures of a floor image.</summary>
internal sealed class FloorSurfaceImages : IDisposable
{
    private readonly Texture2D _fog;
    private readonly Texture2D _full;
    private bool _reveal;

    public FloorSurfaceImages(int size)
    {
        _fog = CreateTexture(size);
        _full = CreateTexture(size);
    }

    /// <summary>
    /// Switching mode only changes which texture is returned; both stay current because every tile
    /// upload writes to both.
    /// </summary>
    public Texture2D Texture => _reveal ? _full : _fog;

    public void SetMode(bool reveal) => _reveal = reveal;

    public void UploadTile(FogTileRegion region, Color32[] fog, Color32[] full)
    {
        _fog.SetPixels32(region.X, region.Y, region.Width, region.Height, fog);
        _full.SetPixels32(region.X, region.Y, region.Width, region.Height, full);
    }

    public void ApplyChanges()
    {
        _fog.Apply(updateMipmaps: false);
        _full.Apply(updateMipmaps: false);
    }

    private static Texture2D CreateTexture(int size)
    {
        return new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(_fog);
        UnityEngine.Object.Destroy(_full);
    }
}
