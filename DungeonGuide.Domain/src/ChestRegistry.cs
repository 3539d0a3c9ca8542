/*
 * Keeps chest records in a list the caller supplies. Observe merges each snapshot into a record,
 * matching by current or legacy id, and creates a numbered record when no match exists. Mark and
 * Collect move a record between wanted and done. Targets returns the records still worth visiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGuide
{
    [Serializable]
    public sealed class ChestRecord
    {
        public string? id;
        public string? label;
        public string? contents;
        public Point position;
        public bool collect;
        public bool done;
        public bool discovered;
    }

    public sealed class ChestRegistry
    {
        private readonly List<ChestRecord> _records;
        private readonly GuideText _text;

        /// <summary>
        /// The list is held by reference, so records added by Observe appear in the caller's list
        /// as well.
        /// </summary>
        public ChestRegistry(List<ChestRecord> records, Func<string>? selectedLanguage = null)
        {
            _records = records;
            _text = new GuideText(selectedLanguage);
        }

        public ChestRecord Observe(ChestSnapshot snapshot)
        {
            var record = _records.FirstOrDefault(c => c.id == snapshot.Id || c.id == snapshot.LegacyId);
            if (record == null)
            {
                // The label number is the list size after the add; with two records already
                // stored, the new one is labelled ChestPrefix + "3".
                record = new ChestRecord { label = _text.ChestPrefix + (_records.Count + 1) };
                _records.Add(record);
            }
            // The id is always overwritten, so a record matched through LegacyId is stored under
            // the current id from then on.
            record.id = snapshot.Id;
            record.position = snapshot.Position;
            // A null Contents keeps the text already known.
            if (snapshot.Contents != null) record.contents = snapshot.Contents;
            // Discovered is sticky: once a snapshot reports it, later snapshots cannot clear it.
            record.discovered |= snapshot.Discovered;
            return record;
        }

        public void Mark(ChestRecord record)
        {
            record.collect = true;
            record.done = false;
            record.discovered = true;
        }

        public void Collect(ChestRecord record)
        {
            record.collect = false;
            record.done = true;
            record.discovered = true;
        }

        /// <summary>
        /// Done records are excluded. Marked records always qualify, and unmarked ones only when
        /// discovered with non-empty contents. Sorting descending on collect puts marked records
        /// first, then sorts by label as text.
        /// </summary>
        public List<ChestRecord> Targets()
        {
            return _records
                .Where(c => !c.done && (c.collect || (c.discovered && !string.IsNullOrEmpty(c.contents))))
                .OrderByDescending(c => c.collect)
                .ThenBy(c => c.label)
                .ToList();
        }
    }

    /// <summary>
    /// A single observation passed to Observe; LegacyId lets older records match.
    /// </summary>
    public sealed class ChestSnapshot
    {
        public string? Id;
        public string? LegacyId;
        public string? Contents;
        public Point Position;
        public bool Discovered;
    }
}
