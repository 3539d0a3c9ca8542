using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DungeonGuide
{
    /// <summary>
    /// Names a dungeon's cached geometry: a SHA-256 over everything the scan depends on, so any
    /// change of world, dungeon, bounds or scan settings gives another key.
    /// </summary>
    internal static class GeometryCacheKey
    {
        public static string Create(DungeonArea area, string world, GuideSettings settings)
        {
            // Bounds are rounded to centimetres and the settings clamped as the scan clamps them,
            // so equal scans share a key.
            string text = string.Join("|", world, area.Id,
                Number(area.Bounds.min.x), Number(area.Bounds.min.y), Number(area.Bounds.min.z),
                Number(area.Bounds.max.x), Number(area.Bounds.max.y), Number(area.Bounds.max.z),
                Number(Math.Clamp(settings.Spacing.Value, 0.75f, 3f)), Math.Clamp(settings.Columns.Value, 1000, 120000));
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        static string Number(float value) { return value.ToString("F2", CultureInfo.InvariantCulture); }
    }
}
