/*
 * Builds per-floor bounding boxes for the overview map. OverviewFloor widens an x/z box for one
 * floor. OverviewFloorCatalog fills these boxes from graph nodes as resumable iterators that yield
 * once per unit of work, and its Update replays only new exploration changes from a cursor.
 * OverviewCatalogPair keeps a full catalogue of every floored node and a known catalogue limited
 * to explored nodes, and exposes them only while the known one matches the current exploration
 * generation. Build must run before Update, because Update reuses the graph stored by Build.
 */
namespace DungeonGuide {
    internal sealed class OverviewFloor {
        public int Floor { get; }
        public Point Minimum { get; private set; }
        public Point Maximum { get; private set; }
        public OverviewFloor(int floor, Point position) { Floor = floor; Minimum = Maximum = position; }
        /// <summary>
        /// Only x and z widen; y keeps the height of the first position.
        /// </summary>
        public void Include(Point position) {
            Minimum = new Point(System.Math.Min(Minimum.x, position.x), Minimum.y, System.Math.Min(Minimum.z, position.z));
            Maximum = new Point(System.Math.Max(Maximum.x, position.x), Maximum.y, System.Math.Max(Maximum.z, position.z));
        }
    }

    internal sealed class OverviewFloorCatalog {
        readonly System.Collections.Generic.Dictionary<int, OverviewFloor> _entries = new System.Collections.Generic.Dictionary<int, OverviewFloor>();
        readonly System.Collections.Generic.Dictionary<string, NavNode> _nodes = new System.Collections.Generic.Dictionary<string, NavNode>();
        int _cursor;

        public System.Collections.Generic.IReadOnlyList<OverviewFloor> Floors { get; private set; } = new System.Collections.Generic.List<OverviewFloor>();

        /// <summary>
        /// Clears all state and rebuilds from scratch. Nothing runs until the caller enumerates,
        /// and Floors changes only after the last yield. Every node is indexed by key, including
        /// unfloored and unexplored ones, so Update can find them later; when two nodes share a
        /// key, the later one wins.
        /// </summary>
        public System.Collections.Generic.IEnumerable<byte> Build(NavGraph graph, Exploration exploration, bool revealAll) {
            _entries.Clear(); _nodes.Clear(); _cursor = 0;
            foreach (var node in graph.Nodes) {
                yield return 0;
                _nodes[node.Key] = node;
                // A negative floor is never placed. revealAll skips the exploration check.
                if (node.Floor < 0 || !(revealAll || exploration.Has(node))) continue;
                Include(_entries, node);
            }
            // Highest floor number comes first.
            Floors = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(_entries.Values, floor => floor.Floor));
        }

        /// <summary>
        /// Consumes Changes from _cursor up to the count seen at the start; entries appended during
        /// the loop wait for the next call. Boxes only grow here and nothing is removed.
        /// </summary>
        public System.Collections.Generic.IEnumerable<byte> Update(Exploration exploration) {
            int end = exploration.Changes.Count;
            while (_cursor < end) {
                yield return 0;
                string key = exploration.Changes[_cursor++].Key;
                // Unknown keys, unfloored nodes and nodes no longer explored are skipped, but the
                // cursor still moves past them.
                if (!_nodes.TryGetValue(key, out var node) || node.Floor < 0 || !exploration.Has(node)) continue;
                Include(_entries, node);
            }
            Floors = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(_entries.Values, floor => floor.Floor));
        }

        static void Include(System.Collections.Generic.Dictionary<int, OverviewFloor> floors, NavNode node) {
            if (floors.TryGetValue(node.Floor, out var floor)) floor.Include(node.Position);
            else floors.Add(node.Floor, new OverviewFloor(node.Floor, node.Position));
        }
    }

    internal sealed class OverviewCatalogPair {
        readonly OverviewFloorCatalog _full = new OverviewFloorCatalog();
        readonly OverviewFloorCatalog _known = new OverviewFloorCatalog();
        NavGraph _graph;
        int _generation;
        public bool Ready { get; private set; }
        public int Revision { get; private set; }
        /// <summary>
        /// Empty until a build or update has finished against the current generation.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<OverviewFloor> AllFloors => Ready ? _full.Floors : System.Array.Empty<OverviewFloor>();

        public System.Collections.Generic.IReadOnlyList<OverviewFloor> Visible(bool reveal) =>
            Ready ? (reveal ? _full.Floors : _known.Floors) : System.Array.Empty<OverviewFloor>();

        /// <summary>
        /// Clears Ready and bumps Revision, then builds the full catalogue (reveal all) and the
        /// known catalogue, one after the other, in the same enumeration.
        /// </summary>
        public System.Collections.Generic.IEnumerable<byte> Build(NavGraph graph, Exploration exploration) {
            Ready = false;
            Revision++;
            _graph = graph;
            _generation = exploration.Generation;

            foreach (var unit in _full.Build(graph, exploration, true)) yield return unit;
            foreach (var unit in _known.Build(graph, exploration, false)) yield return unit;

            // If the generation changed during the build, Ready stays false.
            Publish(exploration, _generation);
        }

        // Exploration changes are applied incrementally. A generation switch rebuilds only the known catalogue;
        // the full catalogue depends on graph topology rather than on exploration.
        public System.Collections.Generic.IEnumerable<byte> Update(Exploration exploration) {
            // The generation is captured once. If it changes mid-run, the loop stops early, and
            // Publish leaves Ready false while storing the captured generation, so the next Update
            // sees a mismatch and rebuilds.
            int generation = exploration.Generation;
            bool rebuild = _generation != generation;
            if (rebuild) { Ready = false; Revision++; }
            // A rebuild resets the known cursor to zero. The full catalogue is never touched here.
            var job = rebuild ? _known.Build(_graph, exploration, false) : _known.Update(exploration);
            using (var enumerator = job.GetEnumerator())
                while (generation == exploration.Generation && enumerator.MoveNext())
                    yield return enumerator.Current;
            Publish(exploration, generation);
        }

        public OverviewFloor FullFloor(int floor) => Find(AllFloors, floor);
        public OverviewFloor KnownFloor(int floor) => Find(Visible(false), floor);

        /// <summary>
        /// Revision increments on every publish, whether or not Ready becomes true, so comparing
        /// the counter reveals each finished pass.
        /// </summary>
        void Publish(Exploration exploration, int generation) {
            Ready = generation == exploration.Generation;
            _generation = generation;
            Revision++;
        }

        /// <summary>
        /// Linear scan that returns null when the floor is absent, which includes the not-Ready
        /// case.
        /// </summary>
        static OverviewFloor Find(System.Collections.Generic.IReadOnlyList<OverviewFloor> floors, int id) {
            for (int i = 0; i < floors.Count; i++) if (floors[i].Floor == id) return floors[i];
            return null;
        }
    }
}
