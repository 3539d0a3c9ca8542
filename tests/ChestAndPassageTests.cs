/*
 * Each test passes a script of world-building and input commands to HostHarness.Run, which returns
 * the printed output and, for some tests, the config folder the run wrote. The test then checks
 * the navigation, hud, notice and saved-run lines found there. Navigation pulls out the navigation
 * lines, and most tests compare only the status in their parentheses, one per show in script
 * order. The door test and the tool test share the Vault script and append their own commands
 * after its closing show.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DungeonGuide.Tests;

// Chests, grapple, doors and destruction, equipment and the map guards, each run from the start command.
public class ChestAndPassageTests
{
    // The host plays frames far faster than real time, and the test runner holds pool threads: enough pool threads let the
    // plugin's background work (geometry restore, floor analysis) keep up.
    public ChestAndPassageTests() => System.Threading.ThreadPool.SetMinThreads(8, 8);

    // Two halves of a hall split by a wall at x 10 with a locked door and a pile of rocks; the entrance is in the far half.
    private const string Vault = """
        dungeon Vault -2 4990 -2 22 5010 12
        room Hall -2 4990 -2 22 5008 12
        box floor 0 4999 0 20 5000 10
        box ceiling 0 5003 0 20 5003.5 10
        box wallA 10 5000 0 10.4 5003 1.8
        box wallB 10 5000 4.2 10.4 5003 5.8
        box wallC 10 5000 8.2 10.4 5003 10
        door Gate 10 5000 1.8 10.4 5003 4.2 IronKey
        breakable Rocks 10 5000 5.8 10.4 5003 8.2 30 1
        spawn 0 30 0
        enter 18 5000 5
        wait 1
        spawn 2 5000 5
        wait 12
        key F10
        wait 2
        show

        """;

    /// <summary>
    /// Keeps the lines that start with navigation:, trimmed and in output order, so index n is the
    /// nth show that printed one. For example, "navigation: Chest (None), route 5 nodes" is kept
    /// whole, and callers split "None" out of it.
    /// </summary>
    private static string[] Navigation(string output) =>
        output.Split('\n').Where(l => l.StartsWith("navigation:")).Select(l => l.Trim()).ToArray();

    [Fact]
    public void ChestsAreMarkedNamedCollectedCycledAndSaved()
    {
        // F7 first runs with nothing aimed at. After aim A, F7 names the chest Chest 1; Shift+F7
        // with the typed text renames it Gold pile, and Control+F7 marks it collected. F8 is then
        // pressed once with nothing aimed at and once after walking toward chest B.
        var output = HostHarness.Run("""
            dungeon Crypt -2 4995 -2 32 5010 22
            room Hall -2 4999 -2 32 5006 22
            box floor -2 4999 -2 32 5000 22
            chest A 5 5000 5 3 Coins
            chest B 25 5000 15 2 Ruby
            spawn 0 30 0
            enter 1 5000 1
            wait 12
            key F7
            aim A
            key F7
            key LeftShift+F7
            type Gold pile
            show
            key LeftControl+F7
            aim
            key F8
            walk 20 5000 12
            wait 4
            key F8
            show
            quit
            """, out var config);
        // Each notice is searched for anywhere in the output, so this checks that each appeared,
        // not the order they came in.
        foreach (var notice in new[] { "Open or aim at a chest first", "Collect: Chest 1", "Saved: Gold pile", "Collected: Gold pile", "No known chests" })
            Assert.Contains("[Notice] " + notice, output);
        // Both shows must print a Chest goal with status None. The [1-9] after route rejects a
        // route of zero length.
        Assert.Equal(2, Navigation(output).Length);
        Assert.All(Navigation(output), l => Assert.Matches(@"^navigation: Chest \(None\), route [1-9]", l));
        Assert.Contains("hud: Chest: Chest 2", output);
        // Single also asserts that the run saved exactly one json file in the DungeonGuide folder
        // under the config path.
        var run = File.ReadAllText(Directory.GetFiles(Path.Combine(config, "DungeonGuide"), "*.json").Single());
        // ToDictionary throws on a repeated label, so the renamed Gold pile and Chest 2 must also
        // have distinct labels.
        var chests = System.Text.Json.JsonDocument.Parse(run).RootElement.GetProperty("chests").EnumerateArray()
            .ToDictionary(c => c.GetProperty("label").GetString());
        Assert.True(chests["Gold pile"].GetProperty("done").GetBoolean());
        // Chest B was declared with count 2 and item Ruby, and the saved contents join the two as
        // 2× Ruby.
        Assert.Equal("2× Ruby", chests["Chest 2"].GetProperty("contents").GetString());
    }

    [Fact]
    public void GrappleCrossesAGapOnlyWithTheItem()
    {
        // The near floor ends at x 10 and the far floor starts at x 16, leaving 6 m with no floor
        // between them. The player is respawned at x 3 on the near side, while the entrance is at
        // x 22 on the far side.
        var output = HostHarness.Run("""
            dungeon Pit -2 4990 -2 30 5010 12
            room Hall -2 4990 -2 30 5008 12
            box near 0 4999 0 10 5000 10
            box far 16 4999 0 26 5000 10
            box wall 26 5000 0 27 5008 10
            spawn 0 30 0
            enter 22 5000 5
            wait 1
            spawn 3 5000 5
            wait 12
            key F10
            wait 2
            show
            give Hook grapple
            wait 6
            walk 9.6 5000 5
            wait 1
            show
            take Hook
            wait 3
            show
            quit
            """, out _);
        var navigation = Navigation(output);
        // The three shows give NoRoute before the hook, None while it is held and NoRoute again
        // after take Hook, so the crossing depends on carrying the item. Split('(', ')')[1] takes
        // the status between the parentheses.
        Assert.Equal(new[] { "NoRoute", "None", "NoRoute" }, navigation.Select(l => l.Split('(', ')')[1]));
        // Only the route planned while the hook is held ends with the grapple marker.
        Assert.EndsWith(", grapple", navigation[1]);
        // Walking to x 9.6, just short of the near floor's edge at x 10, makes the hud point to
        // the grapple.
        Assert.Contains("hud: Entrance | Use the grapple here", output);
    }

    [Fact]
    public void DoorsAndDestructionUpdateTheRoute()
    {
        // The player starts west of the wall at x 10 and the entrance is east of it, so any route
        // has to pass either the Gate, which is locked with IronKey, or the Rocks.
        var output = HostHarness.Run(Vault + """
            opendoor Gate
            wait 2
            show
            closedoor Gate
            wait 2
            show
            destroy Rocks
            wait 2
            show
            quit
            """, out _);
        // There is one status per show: first the Vault's own show with the gate shut and the
        // rocks whole, then the shows after opendoor, closedoor and destroy Rocks.
        Assert.Equal(new[] { "NoRoute", "None", "NoRoute", "None" }, Navigation(output).Select(l => l.Split('(', ')')[1]));
        // Breaking the rocks only re-checks the passages: the one scan is the first.
        Assert.Single(output.Split('\n'), l => l.Contains("Scan complete"));
    }

    [Fact]
    public void AToolThatBreaksTheRocksMakesTheirPassageRoutable()
    {
        // Giving a weapon alone leaves the rocks in the way; the tool given later is what the
        // final route relies on.
        var output = HostHarness.Run(Vault + """
            give Club weapon
            wait 1.5
            show
            give Pick tool 1
            wait 2.5
            show
            quit
            """, out _);
        // The statuses are NoRoute from the Vault's show, NoRoute after the Club and None after
        // the Pick.
        Assert.Equal(new[] { "NoRoute", "NoRoute", "None" }, Navigation(output).Select(l => l.Split('(', ')')[1]));
        // The route after the Pick must contain nodes, so a None status with an empty route fails
        // here.
        Assert.DoesNotContain("route 0 nodes", Navigation(output)[2]);
    }

    [Fact]
    public void MapGuardsHoldBackTheGamesMapWhileTheDungeonShows()
    {
        // Map open comes first, and Alt+M then switches views between the two mapclick commands.
        var output = HostHarness.Run("""
            dungeon Crypt -2 4995 -2 12 5010 12
            room Hall -2 4999 -2 12 5006 12
            box floor -2 4999 -2 12 5000 12
            spawn 0 30 0
            enter 1 5000 1
            wait 12
            map open
            mapclick
            key LeftAlt+M
            mapclick
            show
            key LeftAlt+M
            showpoint
            show
            quit
            """, out _);
        // The mapclick lines are compared in order. The first click comes while the dungeon view
        // shows and is held back; the second comes after Alt+M and reaches the game's map.
        Assert.Equal(new[] { "mapclick: held back from the game's map", "mapclick: the game's map handled the click" },
            output.Split('\n').Where(l => l.StartsWith("mapclick:")).Select(l => l.Trim()));
        // Alt+M left the large map open; showpoint went back to the world view.
        Assert.Equal(new[] { "map: large, world view", "map: large, world view" },
            output.Split('\n').Where(l => l.StartsWith("map:")).Select(l => string.Join(",", l.Split(',').Take(2))));
        // On quit, every game method the plugin patched must be restored, or the printed count
        // would be above 0.
        Assert.Contains("quit: 0 game methods still patched", output);
    }
}
