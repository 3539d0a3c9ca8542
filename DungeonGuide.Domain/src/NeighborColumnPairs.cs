/*
 * Lazily lists candidate node pairs between a grid column and its neighbours. For each offset
 * whose column exists, every node of the origin column is paired with every node of that neighbour
 * column.
 */
namespace DungeonGuide {
    internal static class NeighborColumnPairs {
        public static System.Collections.Generic.IEnumerable<(int From, int To)> Enumerate(
            System.Collections.Generic.IReadOnlyDictionary<(int, int), System.Collections.Generic.List<int>> columns,
            (int X, int Z) origin,
            System.Collections.Generic.IReadOnlyList<(int, int)> offsets) {
            // The origin must be a key of columns, or the indexer throws. Because this is an
            // iterator, the throw happens when enumeration starts, not at the call.
            var source = columns[origin];
            foreach (var offset in offsets) {
                // Offsets that land on absent columns are skipped. Pairs always point from the
                // origin to the neighbour.
                if (!columns.TryGetValue((origin.X + offset.Item1, origin.Z + offset.Item2), out var destination)) continue;
                foreach (var pair in CrossProduct(source, destination))
                    yield return pair;
            }
        }
        static System.Collections.Generic.IEnumerable<(int From, int To)> CrossProduct(
            System.Collections.Generic.List<int> source,
            System.Collections.Generic.List<int> destination) {
            foreach (var from in source)
            foreach (var to in destination)
                yield return (from, to);
        }
    }
}
