/*
 * Patches the game's Teleport.Interact(Player) with a Harmony postfix, so that after a successful
 * teleport the player's new position goes to the observe callback. The callbacks sit in static
 * fields because the postfix is static. The constructor sets them and patches, and Dispose
 * unpatches and clears them, so a second instance would replace the first one's callbacks.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace DungeonGuide;

/// <summary>Reports where the player arrives when the game moves them through a dungeon entrance.</summary>
internal sealed class DungeonEntranceHooks : IDisposable
{
    private readonly Harmony _harmony = new("zip.dungeonguide.entrances");
    private static Action<Vector3> s_observe;
    private static Action<Exception> s_report;

    public DungeonEntranceHooks(Action<Vector3> observe, Action<Exception> error)
    {
        s_observe = observe;
        s_report = error;
        // If the method is not found, nothing is patched and the error callback receives a
        // MissingMethodException instead.
        var interact = AccessTools.Method(typeof(Teleport), "Interact", new[] { typeof(Player) });
        if (interact != null)
            _harmony.Patch(interact, postfix: new HarmonyMethod(typeof(DungeonEntranceHooks), nameof(Arrived)));
        else
            s_report?.Invoke(new MissingMethodException(typeof(Teleport).FullName, "Interact(Player)"));
    }

    /// <summary>
    /// Harmony fills __0 with Interact's first argument and __result with its return value.
    /// </summary>
    private static void Arrived(Player __0, bool __result)
    {
        try
        {
            // The position is reported only for a teleport that returned true and a player object
            // that still exists (Unity's bool conversion). Exceptions go to the error callback
            // instead of into the game's call.
            if (__result && __0)
                s_observe?.Invoke(__0.transform.position);
        }
        catch (Exception e) { s_report?.Invoke(e); }
    }

    public void Dispose()
    {
        _harmony.UnpatchSelf();
        s_observe = null;
        s_report = null;
    }
}
