namespace DungeonGuide {
    /// <summary>
    /// The landings of a stair group to draw: the lowest and the highest of its nodes, each -1
    /// while it is unexplored, unless the whole dungeon is revealed.
    /// </summary>
    internal static class StairMarkerSelection {
        public static (int Lower, int Upper) Select(NavGraph graph, StairMarkerGroup group, Exploration exploration, bool reveal) {
            int lower = -1, upper = -1;
            foreach (int id in group.Nodes) {
                float y = graph.Nodes[id].Position.y;
                if (lower < 0 || y < graph.Nodes[lower].Position.y) lower = id;
                if (upper < 0 || y > graph.Nodes[upper].Position.y) upper = id;
            }
            return (Shown(graph, lower, exploration, reveal), Shown(graph, upper, exploration, reveal));
        }

        private static int Shown(NavGraph graph, int id, Exploration exploration, bool reveal) =>
            id >= 0 && (reveal || exploration.Has(graph.Nodes[id])) ? id : -1;
    }
}
