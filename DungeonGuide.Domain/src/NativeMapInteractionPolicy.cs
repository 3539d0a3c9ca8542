/*
 * Names the native map handlers that need a pointer guard. RequiresPointerGuard is an exact,
 * case-sensitive lookup in a fixed set, and any other name answers false.
 */
namespace DungeonGuide {
    internal static class NativeMapInteractionPolicy {
        static readonly System.Collections.Generic.HashSet<string> s_pointerMethods =
            new System.Collections.Generic.HashSet<string> { "OnMapLeftDown", "OnMapLeftUp", "OnMapDblClick",
                "OnMapLeftClick", "OnMapMiddleClick", "OnSmallMapClick", "RemovePinUnderPointer", "DebugTeleport",
                "OnPressedPingIcon", "ShowPinNameInput" };
        public static bool RequiresPointerGuard(string method) => s_pointerMethods.Contains(method);
    }
}
