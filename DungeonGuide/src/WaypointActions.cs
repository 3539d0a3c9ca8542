/*
 * Handles the waypoint commands for the current session: creating a waypoint at the player's
 * position, cycling the selection, renaming through a note dialog, and removing. Each change wraps
 * the run's waypoint list in a new WaypointRegistry, updates navigation, and saves the run, with
 * the notice shown only when the save succeeds. Changes are refused when the session is not the
 * runtime's current one or is read-only.
 */
using System;
using UnityEngine;

namespace DungeonGuide;

internal sealed class WaypointActions
{
    private readonly GuideRuntime _runtime;
    private readonly SessionLifecycle _lifecycle;
    private readonly NavigationCoordinator _navigator;
    private readonly NoteDialog _dialog;
    private readonly UserNotice _notice;
    private readonly GuideText _text;

    public WaypointActions(GuideRuntime runtime, SessionLifecycle lifecycle, NavigationCoordinator navigator,
                           NoteDialog dialog, UserNotice notice, GuideText text)
    {
        _runtime = runtime; _lifecycle = lifecycle; _navigator = navigator; _dialog = dialog; _notice = notice; _text = text;
    }

    /// <summary>
    /// Returns true for all four waypoint commands, even when the action did nothing (for example
    /// with no local player). Other commands return false.
    /// </summary>
    public bool TryExecute(GuideCommand command, DungeonSession session)
    {
        switch (command)
        {
            case GuideCommand.MarkLocation:
                if (Player.m_localPlayer) Create(session, UnityPoints.P(Player.m_localPlayer.transform.position));
                return true;
            case GuideCommand.NextLocation:
                // Next receives the navigator's current waypoint, which may be null. Select shows
                // NoWaypoint if the result is null or not in the list.
                Select(session, new WaypointRegistry(session.Data.waypoints).Next(_navigator.Waypoint));
                return true;
            case GuideCommand.RenameLocation:
                Rename(session, _navigator.Waypoint);
                return true;
            case GuideCommand.RemoveLocation:
                Remove(session, _navigator.Waypoint);
                return true;
            default: return false;
        }
    }

    /// <summary>
    /// The default label uses the count taken before adding: with two saved waypoints, the new
    /// label ends in 3. The new waypoint becomes the navigation target even if the save then fails.
    /// </summary>
    public void Create(DungeonSession session, Point position)
    {
        if (!Writable(session)) return;
        WaypointRecord record = new WaypointRegistry(session.Data.waypoints)
            .Add(position, _text.WaypointPrefix + (session.Data.waypoints.Count + 1));
        _navigator.ToWaypoint(record); SaveNotice(session, _text.WaypointAdded + record.label);
    }

    /// <summary>
    /// Changes only the navigation target; nothing is saved.
    /// </summary>
    public void Select(DungeonSession session, WaypointRecord record)
    {
        if (record == null || !session.Data.waypoints.Contains(record)) { _notice.Show(_text.NoWaypoint); return; }
        _navigator.ToWaypoint(record); _notice.Show(_text.WaypointSelected + record.label);
    }

    /// <summary>
    /// The name arrives later through the dialog callback, so AcceptName checks the session and
    /// read-only flag again before changing anything.
    /// </summary>
    public void Rename(DungeonSession session, WaypointRecord record)
    {
        if (!Owned(session, record) || !Writable(session)) return;
        _dialog.Request(record.label, _text.WaypointNamePrompt,
            value => AcceptName(session, record, value));
    }

    private void AcceptName(DungeonSession session, WaypointRecord record, string value)
    {
        if (!ReferenceEquals(_runtime.Session, session) || session.ReadOnly) return;
        // Saves only when the registry reports that the rename was applied.
        if (new WaypointRegistry(session.Data.waypoints).Rename(record, value)) SaveNotice(session, _text.WaypointAdded + record.label);
    }

    /// <summary>
    /// Navigation stops only when the removed record is the current target.
    /// </summary>
    public void Remove(DungeonSession session, WaypointRecord record)
    {
        if (!Owned(session, record) || !Writable(session)) return;
        new WaypointRegistry(session.Data.waypoints).Remove(record);
        if (ReferenceEquals(_navigator.Waypoint, record)) _navigator.Stop();
        SaveNotice(session, _text.WaypointRemoved + record.label);
    }

    /// <summary>
    /// Membership is checked with the list's Contains; a failure shows NoWaypoint.
    /// </summary>
    private bool Owned(DungeonSession session, WaypointRecord record)
    {
        if (record != null && session.Data.waypoints.Contains(record)) return true;
        _notice.Show(_text.NoWaypoint); return false;
    }

    /// <summary>
    /// A stale session gets the same SaveWriteFailed notice as a read-only one.
    /// </summary>
    private bool Writable(DungeonSession session)
    {
        if (ReferenceEquals(_runtime.Session, session) && !session.ReadOnly) return true;
        _notice.Show(_text.SaveWriteFailed); return false;
    }

    private void SaveNotice(DungeonSession session, string message)
    {
        if (_lifecycle.Save(session)) _notice.Show(message);
    }
}
