/*
 * Layout constants for the overview screen; TextureSize is also passed as the floor-plan raster
 * size in ProjectedOverviewSurface.Tick, so changing it changes rendering resolution.
 */
namespace DungeonGuide
{
    internal static class OverviewStyle
    {
        internal const int TextureSize = 192;
        internal const float MinimumCardWidth = 200f;
        internal const float Gap = 12f;
        internal const float CardInset = 8f;
        internal const float CaptionInset = 4f;
        internal const float CaptionHeight = 26f;
        internal const float OuterMargin = 20f;
        internal const float ToolbarGap = 24f;
        internal const float HintHeight = 28f;
        internal const float GridTop = 44f;
        internal const float ScrollSpeed = 40f;
    }
}
