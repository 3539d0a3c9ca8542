
/*
 * Compile-time constants naming the plugin and its version. PluginBuild repeats the same values
 * under a second name, and DisplayVersion is Version followed by a build suffix.
 */
namespace DungeonGuide
{
    internal static class PluginInfo
    {
        public const string Guid = "zip.dungeonguide";
        public const string Name = "Valheim Dungeon Guide";
        public const string Version = "0.1.2.681";
        public const string DisplayVersion = Version + "-dev.1+6c1a03dc8674c116f621c709a674400ec00a44c7";
    }
    internal static class PluginBuild
    {
        internal const string Version = PluginInfo.Version;
        internal const string DisplayVersion = PluginInfo.DisplayVersion;
    }
}
