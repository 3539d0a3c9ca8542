using UnityEngine;

namespace DungeonGuide
{
    internal static class MapTexture
    {
        // A square texture filled with the colour at zero alpha: transparent, and bilinear
        // filtering at a marker's edge blends toward the colour rather than black.
        public static Texture2D Create(string name, int size, FilterMode filter, Color32 color)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = name,
                filterMode = filter,
                wrapMode = TextureWrapMode.Clamp
            };
            var pixels = new Color32[size * size];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(color.r, color.g, color.b, 0);
            texture.SetPixels32(pixels);
            texture.Apply(false);
            return texture;
        }
    }
}
