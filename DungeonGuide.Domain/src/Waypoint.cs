using System;
using System.Collections.Generic;

namespace DungeonGuide
{
    /// <summary>A personal location saved with the run.</summary>
    [Serializable]
    public sealed class WaypointRecord
    {
        public string? id;
        public string? label;
        public Point position;
    }

    /// <summary>A jump or drop the player made, saved with the run as proof that it can be done.</summary>
    [Serializable]
    public sealed class TraversalProof
    {
        public Point from, to;
        public float jumpForce;
        public float jumpSkill;
    }

    public sealed class WaypointRegistry
    {
        private readonly List<WaypointRecord> _records;

        public WaypointRegistry(List<WaypointRecord> records)
        {
            _records = records;
        }

        /// <summary>
        /// A record needs an id, a label and a finite position.
        /// </summary>
        public static bool IsValid(WaypointRecord? record)
        {
            return record != null && !string.IsNullOrWhiteSpace(record.id) && !string.IsNullOrWhiteSpace(record.label)
                && float.IsFinite(record.position.x) && float.IsFinite(record.position.y) && float.IsFinite(record.position.z);
        }

        public WaypointRecord Add(Point position, string label)
        {
            var record = new WaypointRecord { id = Guid.NewGuid().ToString("N"), label = label, position = position };
            _records.Add(record);
            return record;
        }

        /// <summary>
        /// The record after current, wrapping to the first; the first when current is not listed,
        /// and null for an empty list.
        /// </summary>
        public WaypointRecord? Next(WaypointRecord? current)
        {
            if (_records.Count == 0) return null;
            int index = current == null ? -1 : _records.IndexOf(current);
            return _records[(index + 1) % _records.Count];
        }

        /// <summary>
        /// Blank text leaves the label as it is and returns false.
        /// </summary>
        public bool Rename(WaypointRecord record, string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            record.label = value.Trim();
            return true;
        }

        public bool Remove(WaypointRecord record) => _records.Remove(record);
    }
}
