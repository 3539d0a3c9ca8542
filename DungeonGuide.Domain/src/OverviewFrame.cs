/*
 * Derives a square overview frame for one floor from its box. It can test an existing
 * FloorPlanRaster against that frame and compute the normalized crop of the raster that shows it.
 */
namespace DungeonGuide {
    internal readonly struct OverviewFrame {
        public int Floor { get; }
        public Point Center { get; }
        public float Span { get; }
        public OverviewFrame(OverviewFloor floor, float spacing) {
            Floor = floor.Floor;
            Center = new Point((floor.Minimum.x + floor.Maximum.x) / 2, 0, (floor.Minimum.z + floor.Maximum.z) / 2);
            // The side is the larger of width and depth plus three spacing units. Example: a 10×6
            // box with spacing 2 gives Span 16.
            Span = System.Math.Max(floor.Maximum.x - floor.Minimum.x, floor.Maximum.z - floor.Minimum.z) + spacing * 3f;
        }

        /// <summary>
        /// Uses exact float comparison, so any change to the box yields a frame that no longer
        /// matches.
        /// </summary>
        public bool Matches(FloorPlanRaster raster) =>
            raster != null && raster.Floor == Floor && raster.Center.x == Center.x && raster.Center.z == Center.z && raster.Span == Span;

        /// <summary>
        /// Returns the crop's lower corner in raster units (0..1) and its size. Example: same
        /// center, Span 16 on a raster of Span 32 gives scale 0.5 and corner (0.25, 0.25).
        /// </summary>
        public (float X, float Y, float Scale) Crop(FloorPlanRaster raster) {
            float scale = Span / raster.Span;
            return ((Center.x - raster.Center.x) / raster.Span + 0.5f - scale / 2,
                    (Center.z - raster.Center.z) / raster.Span + 0.5f - scale / 2, scale);
        }
    }
}
