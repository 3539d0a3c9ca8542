/*
 * Patches Minimap with Harmony prefixes that consult the constructor's delegates. Pointer handlers
 * are skipped while the dungeon layer is active, ShowPointOnMap first runs the reveal action, and
 * SetMapMode is skipped while the modified map key holds.
 */
using System;
using System.Linq;
using HarmonyLib;
using System.Reflection;
namespace DungeonGuide
{
	sealed class MapHooks : IDisposable
	{
		const string ShowPointOnMapMethod = "ShowPointOnMap";
		const string SetMapModeMethod = "SetMapMode";
		/// <summary>
		/// These are static because Harmony prefixes are static methods; a second instance replaces
		/// the first one's delegates.
		/// </summary>
		static Func<bool> s_dungeonLayer;
		static Action s_showWorld;
		static Func<bool> s_modifiedMapKey;
		readonly Harmony _harmony = new Harmony("zip.dungeonguide.maps");
		public MapHooks(Func<bool> active, Action reveal, Func<bool> mapKey) { s_dungeonLayer = active; s_showWorld = reveal; s_modifiedMapKey = mapKey; InstallPointerGuards(); InstallWorldReveal(); InstallModeGuard(); }
		/// <summary>
		/// A false prefix return skips the original method; a null delegate lets it run.
		/// </summary>
		static bool AllowPointer() { return s_dungeonLayer == null || !s_dungeonLayer(); }
		static void RevealWorld() { if (s_showWorld != null) s_showWorld(); }
		static bool AllowModeChange() { return s_modifiedMapKey == null || !s_modifiedMapKey(); }
		public void Dispose() { _harmony.UnpatchSelf(); s_dungeonLayer = null; s_showWorld = null; s_modifiedMapKey = null; }
		void InstallPointerGuards()
		{
			// Every method, public or not, whose name the policy selects gets the guard, overloads
			// included.
			foreach (MethodInfo method in typeof(Minimap).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => NativeMapInteractionPolicy.RequiresPointerGuard(m.Name)))
				_harmony.Patch(method, prefix: new HarmonyMethod(typeof(MapHooks), nameof(AllowPointer)));
		}
		void InstallWorldReveal()
		{
			foreach (MethodInfo method in typeof(Minimap).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == ShowPointOnMapMethod)) _harmony.Patch(method, prefix: new HarmonyMethod(typeof(MapHooks), nameof(RevealWorld)));
		}
		void InstallModeGuard()
		{
			foreach (MethodInfo method in typeof(Minimap).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == SetMapModeMethod)) _harmony.Patch(method, prefix: new HarmonyMethod(typeof(MapHooks), nameof(AllowModeChange)));
		}
	}
}
