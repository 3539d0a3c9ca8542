/*
 * A run made of a single quit command must print the banner and write the settings file with its
 * four sections. Afterwards no Harmony postfix may remain on Door.SetState(int).
 */
using System.IO;
using HarmonyLib;
using Xunit;

namespace DungeonGuide.Tests;

public class StartTests
{
    [Fact]
    public void LoadsBindsSettingsAndRemovesItsHooksOnQuit()
    {
        var output = HostHarness.Run("quit\n", out var config);
        Assert.Contains("Valheim Dungeon Guide 0.1.2.681", output);
        Assert.Contains("loaded.", output);
        var settings = File.ReadAllText(Path.Combine(config, "zip.dungeonguide.cfg"));
        foreach (var section in new[] { "[Exploration]", "[Scan]", "[Display]", "[Keys]" }) Assert.Contains(section, settings);
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(Door), nameof(Door.SetState), new[] { typeof(int) }));
        // Harmony returns null patch info for a method that was never patched, so both null and an
        // empty postfix list count as removed.
        Assert.True(patches == null || patches.Postfixes.Count == 0);
    }
}
