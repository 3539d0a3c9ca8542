/*
 * Tracks which map keys have been revealed and versions that set. Exploration holds the known
 * keys, a timestamped change log, a global Revision and per-floor counters.
 * ExplorationRevealPolicy decides whether a nav node near the player becomes revealed.
 * ExplorationSweep hands out candidate nodes one at a time, alternating between a nearby and a
 * distant stream. Load replaces the whole set, clears the log and counters, and bumps Generation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DungeonGuide
{
    public sealed class Exploration
    {
        private readonly HashSet<string> _known = new HashSet<string>();
        /// <summary>
        /// Gets one entry per successful reveal, with floor -1 for point reveals. Only Load clears
        /// it.
        /// </summary>
        internal List<(string Key, int Floor, long Timestamp)> Changes { get; } = new List<(string, int, long)>();
        private readonly Dictionary<int, int> _floorRevisions = new Dictionary<int, int>();
        public int Revision { get; private set; }
        internal int Generation { get; private set; }

        /// <summary>
        /// Point reveals are counted under floor -1 and added to every floor's total. With 3
        /// reveals on floor 2 and 1 point reveal, FloorRevision(2) returns 4.
        /// </summary>
        internal int FloorRevision(int floor)
        {
            int revisions;
            return (_floorRevisions.TryGetValue(floor, out revisions) ? revisions : 0)
                + (_floorRevisions.TryGetValue(-1, out revisions) ? revisions : 0);
        }

        private void Changed(string key, int floor)
        {
            Changes.Add((key, floor, Stopwatch.GetTimestamp()));
            int revisions;
            _floorRevisions[floor] = (_floorRevisions.TryGetValue(floor, out revisions) ? revisions : 0) + 1;
            Revision++;
        }

        /// <summary>
        /// Revision keeps increasing across loads, but the floor counters restart at zero, so a
        /// FloorRevision value can repeat after Load; Generation changes on every Load.
        /// </summary>
        public void Load(IEnumerable<string> keys)
        {
            _known.Clear();
            Changes.Clear();
            _floorRevisions.Clear();
            Generation++;
            foreach (var key in keys) _known.Add(key);
            Revision++;
        }

        public bool Has(Point p) => _known.Contains(Point.Key(p));
        public bool Has(NavNode node) => _known.Contains(node.Key);
        /// <summary>
        /// An already known key returns false and records no change or revision.
        /// </summary>
        public bool Reveal(NavNode node)
        { if (!_known.Add(node.Key)) return false; Changed(node.Key, node.Floor); return true; }
        public bool Reveal(Point p)
        { if (!_known.Add(Point.Key(p))) return false; Changed(Point.Key(p), -1); return true; }
        /// <summary>
        /// Returns a new list, so changing it does not affect the known set.
        /// </summary>
        public List<string> Export() => new List<string>(_known);
    }

    internal static class ExplorationRevealPolicy
    {
        public const float MaximumRadius = 10f;

        /// <summary>
        /// Checks run cheapest first: floor match, not yet known, then distance, and only then the
        /// visible callback. A negative physicalFloor never reveals. The radius is capped, so a
        /// request of 15 uses 10.
        /// </summary>
        public static bool TryReveal(
            Exploration exploration,
            NavNode node,
            Point player,
            int physicalFloor,
            Func<Point, Point, bool> visible,
            float radius = MaximumRadius)
        {
            radius = Math.Min(radius, MaximumRadius);
            return physicalFloor >= 0 && node.Floor == physicalFloor
                && !exploration.Has(node) && HorizontalSquared(player, node.Position) <= radius * radius
                && visible(player, node.Position) && exploration.Reveal(node);
        }

        /// <summary>
        /// Only x and z count. A node 6 and 8 units away horizontally and 5 units up gives 100,
        /// which is within radius 10.
        /// </summary>
        private static float HorizontalSquared(Point a, Point b)
            => (a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z);
    }

    /// <summary>
    /// Keeps one enumerator per stream. Each exhausted enumerator is disposed and dropped.
    /// HasDistant turns false once the distant stream runs out or was never set.
    /// </summary>
    internal sealed class ExplorationSweep : IDisposable
    {
        private IEnumerator<NavNode>? _nearby;
        private IEnumerator<NavNode>? _distant;
        private bool _preferNearby = true;
        public bool HasDistant => _distant != null;

        /// <summary>
        /// Replacing a stream disposes the old enumerator first and restarts from the new
        /// candidates.
        /// </summary>
        public void RefreshNearby(IEnumerable<NavNode> candidates)
        {
            _nearby?.Dispose();
            _nearby = candidates.GetEnumerator();
        }

        public void RefreshDistant(IEnumerable<NavNode> candidates)
        {
            _distant?.Dispose();
            _distant = candidates.GetEnumerator();
        }

        /// <summary>
        /// The preference flips on every call, even when the preferred stream is empty: calls go
        /// nearby, distant, nearby, and so on, each falling back to the other stream. The result is
        /// false only when both streams are exhausted.
        /// </summary>
        public bool TryTake(out NavNode node)
        {
            var preferNearby = _preferNearby;
            _preferNearby = !preferNearby;
            return preferNearby
                ? Advance(ref _nearby, out node) || Advance(ref _distant, out node)
                : Advance(ref _distant, out node) || Advance(ref _nearby, out node);
        }

        private static bool Advance(ref IEnumerator<NavNode>? candidates, out NavNode node)
        {
            node = null!;
            if (candidates == null) return false;
            if (candidates.MoveNext()) { node = candidates.Current; return true; }
            candidates.Dispose();
            candidates = null;
            return false;
        }

        /// <summary>
        /// Drops both streams and restores the nearby-first order.
        /// </summary>
        public void Reset()
        {
            _nearby?.Dispose();
            _distant?.Dispose();
            _nearby = _distant = null;
            _preferNearby = true;
        }

        public void Dispose() => Reset();
    }
}
