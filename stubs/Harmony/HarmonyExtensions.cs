// Stand-in for HarmonyX's UnpatchSelf (Lib.Harmony 2.4.3 lacks it): removes every patch made by this Harmony instance.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
