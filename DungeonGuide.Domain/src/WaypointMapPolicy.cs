namespace DungeonGuide
{
    internal static class WaypointMapPolicy
    {
        /// <summary>
        /// The node that owns the raster cell under (u, v), where 0..1 spans the whole raster as in
        /// MapTextureRenderer.UV. Null off the raster, on an empty cell, or on fog unless revealAll.
        /// </summary>
        public static NavNode? Resolve(FloorPlanRaster raster, float u, float v, Exploration exploration, bool revealAll)
        {
            int x = (int)System.Math.Floor(u * raster.Size), y = (int)System.Math.Floor(v * raster.Size);
            if (x < 0 || y < 0 || x >= raster.Size || y >= raster.Size) return null;
            // Owners hold node id plus 1, so 0 is an empty cell.
            int owner = raster.Owners[y * raster.Size + x] - 1;
            if (owner < 0) return null;
            var node = raster.Graph.Nodes[owner];
            return revealAll || exploration.Has(node) ? node : null;
        }
    }
}
