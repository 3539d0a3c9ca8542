/*
 * Patches the game with Harmony: a postfix on Door.SetState(int) and a prefix on
 * Destructible.Destroy(HitData) forward events to callbacks held in static fields, which the
 * static patch methods can reach. Exceptions in the hooks go to the error callback instead of
 * escaping into game code. Dispose removes the patches, clears the callbacks and starts a fresh
 * door table.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace DungeonGuide;

/// <summary>Publishes door state changes and object destruction.</summary>
internal sealed class WorldChangeHooks : IDisposable
{
    private readonly Harmony _harmony = new("zip.dungeonguide.geometry");
    private static ConditionalWeakTable<Door, StrongBox<int>> s_doorStates = new();
    private static Action<Door> s_doorChanged;
    private static Action<Destructible> s_destroyed;
    private static Action<Exception> s_report;

    public WorldChangeHooks(Action<Door> door, Action<Destructible> destruction,
        Action<Exception> error)
    {
        s_doorChanged = door;
        s_destroyed = destruction;
        s_report = error;
        // The callbacks are assigned before the patches, so a missing target method is reported
        // through the new error callback.
        InstallDoorHook();
        InstallDestructionHook();
    }

    private static void DoorStateChanged(Door __instance, int __0)
    {
        try
        {
            // The first call for a door only records its state; later calls raise an event only
            // when the value differs, and the weak table doesn't keep doors alive.
            if (!s_doorStates.TryGetValue(__instance, out var state))
            {
                s_doorStates.Add(__instance, new StrongBox<int>(__0));
                return;
            }
            if (state.Value != __0)
            {
                state.Value = __0;
                s_doorChanged?.Invoke(__instance);
            }
        }
        catch (Exception e) { s_report?.Invoke(e); }
    }

    private static void Destruction(Destructible __instance)
    {
        try
        {
            // Unity's bool conversion skips an instance that is already destroyed.
            if (__instance)
                s_destroyed?.Invoke(__instance);
        }
        catch (Exception e) { s_report?.Invoke(e); }
    }

    public void Dispose()
    {
        _harmony.UnpatchSelf();
        s_doorChanged = null;
        s_destroyed = null;
        s_report = null;
        s_doorStates = new ConditionalWeakTable<Door, StrongBox<int>>();
    }

    private void InstallDoorHook()
    {
        var setState = AccessTools.Method(typeof(Door), "SetState", new[] { typeof(int) });
        if (setState != null)
            _harmony.Patch(setState, postfix: new HarmonyMethod(typeof(WorldChangeHooks), nameof(DoorStateChanged)));
        else
            s_report?.Invoke(new MissingMethodException(typeof(Door).FullName, "SetState(int)"));
    }

    private void InstallDestructionHook()
    {
        var destroy = AccessTools.Method(typeof(Destructible), "Destroy", new[] { typeof(HitData) });
        if (destroy != null)
            _harmony.Patch(destroy, prefix: new HarmonyMethod(typeof(WorldChangeHooks), nameof(Destruction)));
        else
            s_report?.Invoke(new MissingMethodException(typeof(Destructible).FullName,
                "Destroy(HitData)"));
    }
}
