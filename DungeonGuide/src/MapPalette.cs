/*
 * Fixed colours for the map texture and its markers, plus a repeatable noise tint for the map
 * background.
 */
using UnityEngine;

namespace DungeonGuide
{
    // Colored map lines and markers.
    internal static class MapPalette
    {
        internal static readonly Color MapBackground = new Color(0.13f, 0.11f, 0.08f, 1f);
        internal static readonly Color32 TextureBackground = new Color32(17, 22, 27, 255);
        internal static readonly Color32 ExploredFloor = new Color32(91, 109, 121, 255);
        internal static readonly Color32 FloorOutline = new Color32(63, 51, 35, 255);
        internal static readonly Color32 VisitedRoom = new Color32(124, 177, 117, 255);
        internal static readonly Color32 ScannedFloor = new Color32(91, 109, 121, 255);
        internal static readonly Color32 GrappleRoute = new Color32(255, 132, 45, 255);
        internal static readonly Color32 RouteOutline = new Color32(25, 20, 15, 255);
        internal static readonly Color32 Route = new Color32(255, 222, 65, 255);
        internal static readonly Color32 FloorTransition = new Color32(105, 198, 255, 255);
        internal static readonly Color32 FloorTransitionOutline = new Color32(10, 24, 38, 255);
        internal static readonly Color32 UnverifiedPassage = new Color32(180, 126, 208, 255);
        internal static readonly Color32 CollectionChest = new Color32(255, 214, 50, 255);
        internal static readonly Color32 KnownChest = new Color32(198, 134, 62, 255);
        internal static readonly Color32 Entrance = new Color32(45, 215, 223, 255);
        // Distinct from every chest color.
        internal static readonly Color32 Waypoint = new Color32(255, 130, 175, 255);
        internal static readonly Color32 Player = new Color32(255, 255, 255, 255);

        // Deterministic cloud pattern for the map background.
        public static Color32 Cloud(int x, int y)
        {
            // The background is divided into 64-pixel cells, and each cell corner gets its own
            // noise value.
            int cellX = x / 64;
            int cellY = y / 64;
            float fx = (x % 64) / 64f;
            float fy = (y % 64) / 64f;
            // Smoothstep f²(3 − 2f) eases the blend so cell borders don't show as creases.
            fx = fx * fx * (3f - 2f * fx);
            fy = fy * fy * (3f - 2f * fy);
            // Bilinear blend of the four corner values. Each channel then gets base + value × 8;
            // for example, value 0.5 gives (27, 33, 39).
            float value = Mathf.Lerp(Mathf.Lerp(Noise(cellX, cellY), Noise(cellX + 1, cellY), fx),
                Mathf.Lerp(Noise(cellX, cellY + 1), Noise(cellX + 1, cellY + 1), fx), fy);
            return new Color32((byte)(23f + value * 8f), (byte)(29f + value * 8f),
                (byte)(35f + value * 8f), 255);
        }

        private static float Noise(int x, int y)
        {
            // Integer hash of the cell coordinates, masked to 0..255 and scaled to [0, 1].
            // unchecked lets the products wrap instead of throwing on overflow.
            return (unchecked((x * 73856093) ^ (y * 19349663)) & 255) / 255f;
        }
    }
}
