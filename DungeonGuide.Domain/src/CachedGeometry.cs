/*
 * Holds a navigation graph and its floor layout, together with scan settings and status flags that
 * travel with them.
 */
namespace DungeonGuide
{
    internal sealed class CachedGeometry
    {
        public CachedGeometry(NavGraph? graph = null, FloorLayout? layout = null)
        {
            // Null arguments become new empty instances, so Graph and Layout are never null after
            // construction.
            Graph = graph ?? new NavGraph();
            Layout = layout ?? new FloorLayout();
        }

        public NavGraph Graph { get; }
        public FloorLayout Layout { get; }
        public float Spacing;
        public bool Truncated;
        public bool Complete;
        public Point? Entrance;
    }
}
