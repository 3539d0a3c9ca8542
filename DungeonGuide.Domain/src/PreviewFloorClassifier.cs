/*
 * Builds a one-level layout for previews. The node nearest the player within 5 units sets the
 * level height, and it rewrites Floor on every node: 0 within 1.2 of that height, -1 otherwise.
 * With no node in range, it returns an empty layout and leaves floors unchanged.
 */
namespace DungeonGuide {
    internal static class PreviewFloorClassifier {
        public static FloorLayout Classify(NavGraph graph, Point player) {
            int nearest = graph.Nearest(player, 5f);
            var layout = new FloorLayout();
            if (nearest < 0) return layout;
            float y = graph.Nodes[nearest].Position.y;
            layout.Levels.Add(y);
            foreach (var node in graph.Nodes) node.Floor = System.Math.Abs(node.Position.y - y) <= 1.2f ? 0 : -1;
            return layout;
        }
    }
}
