/*
 * Each test appends map commands to the Crypt script and runs it through HostHarness.Run. It then
 * reads back the map, ui, navigation and dump lines that the shows and dumps print, comparing them
 * by their position in the output. Lines filters the output by prefix, and Goals narrows
 * navigation lines to their goal and status. The last test reruns the example program on the
 * config folder that its first run wrote, to check that a setting survives a new start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace DungeonGuide.Tests;

// The dungeon map (job 6), the floor overview (7), the legend (8) and the overlay (9), each run from the start command
// in a crypt of two floors joined by stairs.
public class MapTests
{
    // Enough pool threads for the plugin's background work (see ChestAndPassageTests).
    public MapTests() => System.Threading.ThreadPool.SetMinThreads(8, 8);

    /// <summary>
    /// The main floor's top is at 5000 and the upper floor's top is at 5003. Eight 1 m steps run
    /// from x 13 down to x 6, each 0.375 m higher, from 5000.375 up to 5003, so the last step meets
    /// the upper floor's east edge at x 6.
    /// </summary>
    private const string Crypt = """
        dungeon Crypt -2 4990 -2 18 5015 12
        room Hall -2 4999 -2 18 5008 12
        box floor 0 4999 0 16 5000 10
        box upper 0 5002.5 0 6 5003 10
        box s1 13 5000 7 14 5000.375 10
        box s2 12 5000 7 13 5000.75 10
        box s3 11 5000 7 12 5001.125 10
        box s4 10 5000 7 11 5001.5 10
        box s5 9 5000 7 10 5001.875 10
        box s6 8 5000 7 9 5002.25 10
        box s7 7 5000 7 8 5002.625 10
        box s8 6 5000 7 7 5003 10
        chest Urn 12 5000 3 3 Coins
        spawn 0 30 0
        enter 14 5000 2
        wait 12

        """;

    /// <summary>
    /// Trim drops surrounding whitespace, including a carriage return left over from splitting on
    /// \n alone.
    /// </summary>
    private static string[] Lines(string output, string prefix) =>
        output.Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l.Trim()).ToArray();

    // The goal and status of each navigation line, e.g. "Floor (None)".
    private static string[] Goals(string output) => Lines(output, "navigation:").Select(l => l.Split(',')[0][12..]).ToArray();

    [Fact]
    public void MapControlsKeysWheelAndDragDriveTheDungeonMap()
    {
        // A fresh Guid in the temp path keeps repeated or parallel runs from sharing dump files.
        // The suffixes 1, 2 and 3 are added per dump, and all three files are deleted at the end.
        string png = Path.Combine(Path.GetTempPath(), "dungeonguide-map-" + Guid.NewGuid().ToString("N"));
        var output = HostHarness.Run(Crypt + $"""
            map open
            wait 1
            show
            button Floor up
            show
            button Floor down
            show
            key PageUp
            show
            key Home
            show
            button More
            button Go down
            button Go up
            wait 1
            show
            button Explore
            wait 1
            show
            button Entrance
            wait 1
            show
            button Stop
            button Less
            show
            button World map
            show
            key LeftAlt+M
            dump {png}1.png
            wheel 1
            wait 0.1
            dump {png}2.png
            drag 0.5 0.5 0.7 0.5
            dump {png}3.png
            quit
            """, out _);
        var map = Lines(output, "map:");
        // Split(',')[2] of "map: large, dungeon view, floor 0, player" is " floor 0", and its
        // third space-separated part is 0. The first five shows give 0, 1, 0, 1, 0 around Floor
        // up, Floor down, PageUp and Home.
        Assert.Equal(new[] { "0", "1", "0", "1", "0" }, map.Take(5).Select(l => l.Split(',')[2].Split(' ')[2]));
        Assert.StartsWith("map: large, dungeon view, floor 0, player", map[0]);
        var ui = Lines(output, "ui:");
        // The first ui line holds the floor title followed by the map buttons in order; ui[1],
        // after Floor up, carries the upper floor's title.
        Assert.StartsWith("ui: \"Entrance floor\" [World map] [Floor down] [Floor up] [Follow] [Full dungeon · No] [Overview] [Map legend] [More]", ui[0]);
        Assert.StartsWith("ui: \"Floor +1\"", ui[1]);
        // ui[5] comes after More, which adds the Less to Stop buttons. After Less, ui[8] keeps Map
        // legend and More but has lost Go up.
        Assert.Contains("[Less] [Go up] [Go down] [Explore] [Entrance] [Stop]", ui[5]);
        Assert.Contains("[Map legend] [More]", ui[8]);
        Assert.DoesNotContain("[Go up]", ui[8]);
        Assert.Contains("[Notice] No floor in that direction", output);
        var goals = Goals(output);
        // The sixth to ninth navigation lines come after Go up, Explore, Entrance and Stop. Each
        // sets its own goal, and Stop leaves None.
        Assert.Equal(new[] { "Floor (None)", "Explore (None)", "Entrance (None)", "None (None)" }, goals[5..9]);
        // The Go up route must contain nodes, not only a None status.
        Assert.DoesNotContain("route 0 nodes", Lines(output, "navigation:")[5]);
        Assert.StartsWith("map: large, world view", map[9]);
        Assert.Equal("ui: [Dungeon map]", ui[9]);
        // Alt+M came back to the dungeon; the dumps show its floor image, the wheel zooms in and the drag right pans left.
        var dumps = Lines(output, "dump:");
        Assert.All(dumps, d => Assert.Contains("(layer shown, viewport", d));
        var views = dumps.Select(d => d.Split("viewport ")[1].TrimEnd(')').Split(' ')
            .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        // Each viewport has four numbers. The wheel must shrink the third by more than 0.05, the
        // drag must lower the first by more than 0.05, and the drag must leave the third
        // unchanged.
        Assert.True(views[1][2] < views[0][2] - 0.05f);
        Assert.True(views[2][0] < views[1][0] - 0.05f);
        Assert.Equal(views[1][2], views[2][2]);
        // The first dump must start with the PNG signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png + "1.png")[..4]);
        foreach (var i in "123") File.Delete($"{png}{i}.png");
    }

    [Fact]
    public void OverviewShowsACardPerShownFloorAndACardOpensItsFloor()
    {
        // End toggles the overview on and then off. Full dungeon · No then turns reveal all on
        // before Overview opens it again, and the Floor +1 card is clicked last.
        var output = HostHarness.Run(Crypt + """
            map open
            key End
            wait 1
            show
            key End
            show
            button Full dungeon · No
            button Overview
            wait 1
            show
            button Floor +1
            wait 1
            show
            quit
            """, out _);
        var map = Lines(output, "map:");
        var ui = Lines(output, "ui:");
        // Only the first and third shows are in the overview: the second End closed it, and
        // clicking the card left it.
        Assert.Equal(new[] { true, false, true, false }, map.Select(l => l.Contains(", overview")));
        const string hint = "\"Click a floor to open it · End back to the map\"";
        // Explored, only the entrance floor has a card; the whole dungeon has both (listed in creation order).
        Assert.EndsWith("[Floor map] [Map legend] [More] " + hint + " [Entrance floor]", ui[0]);
        Assert.DoesNotContain(hint, ui[1]);
        // The cards after the hint are split on "] [", rebracketed and sorted, so this checks
        // which cards are present, not their order.
        Assert.Equal(new[] { "[Entrance floor]", "[Floor +1]" }, ui[2].Split(hint + " ")[1].Split("] [").Select(c => "[" + c.Trim('[', ']') + "]").Order());
        // Reveal all is still on when the card opens floor 1.
        Assert.StartsWith("map: large, dungeon view, floor 1, reveal all", map[3]);
        Assert.StartsWith("ui: \"Floor +1\"", ui[3]);
    }

    [Fact]
    public void LegendOpensWithARowPerMarkerAndCloses()
    {
        var output = HostHarness.Run(Crypt + """
            map open
            button Map legend
            show
            button Close
            show
            quit
            """, out _);
        var ui = Lines(output, "ui:");
        // The text after the legend's heading and its Close button is split on the quote, space,
        // quote between entries, so each row is one label with its quotes trimmed.
        var rows = ui[0].Split("\"Map legend\" [Close] ")[1].Split("\" \"").Select(t => t.Trim('"')).ToArray();
        Assert.Equal(new[] { "Explored floor", "Visited room", "Unexplored (fog)", "Walls", "You", "Route", "Grapple crossing",
            "Stairs", "Entrance", "Chest", "Chest to collect", "Personal location", "Unverified passage",
            "Scroll with the mouse wheel" }, rows);
        // After Close, neither the heading nor the button remains.
        Assert.DoesNotContain("\"Map legend\"", ui[1]);
        Assert.DoesNotContain("[Close]", ui[1]);
    }

    [Fact]
    public void F6ShowsTheOverlayOnlyWhileTheLargeMapIsClosed()
    {
        // F6 is pressed once before the map opens and once after it closes. Both the map lines and
        // the ui text follow the presses and the map state.
        var output = HostHarness.Run(Crypt + """
            key F6
            wait 1
            show
            map open
            show
            map close
            key F6
            wait 1
            show
            quit
            """, out _);
        var map = Lines(output, "map:");
        var ui = Lines(output, "ui:");
        // The overlay shows on the small map, carrying the floor title and its Explored state.
        Assert.StartsWith("map: small, dungeon view, floor 0, overlay", map[0]);
        Assert.StartsWith("ui: \"Entrance floor · Explored\" \"F6 hide", ui[0]);
        // While the large map is open, the overlay's Explored text is absent from the ui line.
        Assert.DoesNotContain("· Explored", ui[1]);
        Assert.DoesNotContain("overlay", map[2]);
        // The second F6 turns the overlay off, so the ui line is empty.
        Assert.Equal("ui:", ui[2]);
    }

    [Fact]
    public void RevealAllIsSavedToTheSettingsAndReadAtTheNextStart()
    {
        // This run only turns reveal all on and quits, so the setting must already be written to
        // zip.dungeonguide.cfg in the config folder.
        HostHarness.Run(Crypt + "map open\nbutton Full dungeon · No\nquit\n", out var config);
        Assert.Contains("RevealAll = true", File.ReadAllText(Path.Combine(config, "zip.dungeonguide.cfg")));
        var output = new StringWriter();
        // A second start on the same config, given only a show, must come up with reveal all on.
        global::DungeonGuide.Example.Program.Run(new StringReader("show\n"), output, config);
        Assert.StartsWith("map: small, dungeon view, floor 0, reveal all", Lines(output.ToString(), "map:")[0]);
    }
}
