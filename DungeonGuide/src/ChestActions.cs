/*
 * Turns the container under the local player's crosshair into a chest record in the session's
 * registry, then marks, collects or renames it. Each change is followed by a save and a notice.
 * Observe separately sweeps every container inside the dungeon bounds, so the registry also learns
 * about chests the player has not targeted. Each swept chest is flagged by whether its snapped
 * graph node has already been explored.
 */
using System;
using UnityEngine;

namespace DungeonGuide
{
    // Interprets the player's crosshair as an unwitnessed target and coordinates local state, note, and navigation.
    internal sealed class ChestActions
    {
        private readonly ChestSelector _selector;
        private readonly ChestSnapshotReader _reader;
        private readonly GraphLocator _locator;
        private readonly SessionLifecycle _lifecycle;
        private readonly UserNotice _notice;
        private readonly NoteDialog _nameDialog;
        private readonly GuideText _text;

        /// <summary>
        /// Raised only by Mark, after the session is saved, carrying the marked record to any
        /// listener.
        /// </summary>
        public event Action<ChestRecord> DestinationRequested;

        public ChestActions(ChestSelector selector, ChestSnapshotReader reader, NoteDialog nameDialog, GraphLocator locator, SessionLifecycle lifecycle, UserNotice notice, GuideText text)
        {
            _text = text;
            _selector = selector;
            _reader = reader;
            _nameDialog = nameDialog;
            _locator = locator;
            _lifecycle = lifecycle;
            _notice = notice;
        }

        public void Observe(DungeonSession session)
        {
            // Collects every loaded Container in the scene, unsorted; those outside the session's
            // area bounds are skipped below.
            Container[] found = UnityEngine.Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
            foreach (Container container in found)
            {
                if (!session.Area.Bounds.Contains(container.transform.position)) continue;
                // The sweep reads with false, unlike the true passed for a targeted chest in
                // CurrentChest.
                var snapshot = _reader.Read(container, false);
                int node = _locator.Snap(session.Scan, UnityPoints.V(snapshot.Position), 4f, -1);
                // A negative node index from Snap leaves the chest undiscovered; otherwise it
                // counts as discovered only if the session's exploration already holds that node.
                snapshot.Discovered = node >= 0 && session.Exploration.Has(session.Scan.Graph.Nodes[node]);
                session.Chests.Observe(snapshot);
            }
        }

        /// <summary>
        /// Returns the registry's record for the targeted container, or null after showing a notice
        /// when nothing is targeted. The value returned by Observe is used, so callers always act
        /// on the registry's record.
        /// </summary>
        private ChestRecord CurrentChest(DungeonSession session)
        {
            Container container = _selector.Select(Player.m_localPlayer);
            if (!container)
            {
                _notice.Show(_text.ChestTargetRequired);
                return null;
            }
            return session.Chests.Observe(_reader.Read(container, true));
        }

        public void Mark(DungeonSession session)
        {
            ChestRecord record = CurrentChest(session);
            if (record == null) return;
            session.Chests.Mark(record);
            _lifecycle.Save(session);
            DestinationRequested?.Invoke(record);
            _notice.Show(_text.CollectChest + record.label);
        }

        public ChestRecord Collect(DungeonSession session)
        {
            ChestRecord record = CurrentChest(session);
            if (record == null) return null;
            session.Chests.Collect(record);
            _lifecycle.Save(session);
            _notice.Show(_text.ChestCollected + record.label);
            return record;
        }

        public void Name(DungeonSession session, Func<bool> stillActive)
        {
            ChestRecord chest = CurrentChest(session);
            // Nothing happens when no chest is targeted or no TextInput instance exists; the
            // dialog opens prefilled with the current label.
            if (chest == null || !TextInput.instance) return;
            _nameDialog.Request(chest.label, _text.ChestNotePrompt, value =>
            {
                // stillActive is checked when the dialog answers, because the session may have
                // been left meanwhile; blank input keeps the old label.
                if (!stillActive() || string.IsNullOrWhiteSpace(value)) return;
                chest.label = value.Trim();
                // Renaming also marks the chest, so a chest that was only observed becomes marked
                // once named.
                session.Chests.Mark(chest);
                _lifecycle.Save(session);
                _notice.Show(_text.ChestSaved + chest.label);
            });
        }
    }
}
