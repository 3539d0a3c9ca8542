/*
 * Groups the node indexes of one stair marker under a shared center point.
 */
namespace DungeonGuide {
    internal sealed class StairMarkerGroup {
        public Point Center;
        public System.Collections.Generic.List<int> Nodes { get; } = new System.Collections.Generic.List<int>();
    }
}
