/*
 * Holds the serializable state of one mapped run and raises loaded data to version 4. Upgrade
 * rejects newer versions and fills absent lists with empty ones. It validates waypoints and, for
 * saves older than version 2, marks chests as discovered when they are collected or done. It
 * changes and returns the same object.
 */
using System;
using System.Collections.Generic;

namespace DungeonGuide {
    [Serializable]
    public sealed class SavedRun {
        public int version = 4;
        public string world, dungeon;
        public Point start;
        public List<string> visited = new List<string>();
        public List<RoomVisit> visitedRooms = new List<RoomVisit>();
        public List<ChestRecord> chests = new List<ChestRecord>();
        public List<WaypointRecord> waypoints = new List<WaypointRecord>();
        public List<TraversalProof> traversals = new List<TraversalProof>();
    }

    [Serializable]
    public sealed class RoomVisit {
        public string room;
        public Point local;
    }

    public sealed class SaveMigration {
        public SavedRun Upgrade(SavedRun data) {
            if (data.version > 4) throw new InvalidOperationException("The saved data requires a newer plugin version.");
            if (data.chests == null) data.chests = new List<ChestRecord>();
            if (data.visited == null) data.visited = new List<string>();
            if (data.traversals == null) data.traversals = new List<TraversalProof>();
            if (data.visitedRooms == null) data.visitedRooms = new List<RoomVisit>();
            if (data.waypoints == null) data.waypoints = new List<WaypointRecord>();
            // Waypoints are checked after null lists are replaced, so a missing list passes; one
            // bad or repeated record fails the whole load instead of being dropped.
            ValidateWaypoints(data.waypoints);
            if (data.version < 2) foreach (var chest in data.chests) chest.discovered = chest.collect || chest.done;
            data.version = 4;
            return data;
        }

        static void ValidateWaypoints(IEnumerable<WaypointRecord> records) {
            // Ordinal comparison, so ids differing only in case count as distinct.
            var identifiers = new HashSet<string>(StringComparer.Ordinal);
            foreach (var record in records)
                if (!WaypointRegistry.IsValid(record) || !identifiers.Add(record.id))
                    throw new InvalidOperationException("The saved return locations contain invalid or duplicate records.");
        }
    }
}
