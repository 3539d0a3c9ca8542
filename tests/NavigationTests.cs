/*
 * Each test builds a dungeon with a start-command script, often through Hall, runs it with
 * HostHarness.Run and checks the navigation and hud lines or the run saved as json in the config
 * folder. Run reads that single json file. Explored turns its visited keys back into integers, and
 * Pixels decodes a map dump so a test can look for a colour. One test reruns the example program
 * on the same config to check that explored ground survives a new start.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace DungeonGuide.Tests;

// Exploration, navigation, route hints, locations and jump learning, each run from the start command.
public class NavigationTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test, as in the other
    /// start-command test classes.
    /// </summary>
    public NavigationTests() => System.Threading.ThreadPool.SetMinThreads(8, 8);

    // A 40 m hall; the extra lines build more of it before the player enters at (2, 5000, Z).
    private static string Hall(string extra, string z = "5") => $"""
        dungeon Hall -2 4990 -2 42 5012 12
        room West -2 4999 -2 20 5005 12
        room East 20 4999 -2 42 5005 12
        box floor 0 4999 0 40 5000 10
        {extra}
        spawn 0 30 0
        enter 2 5000 {z}
        wait 12

        """;

    private static string[] Lines(string output, string prefix) =>
        output.Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l.Trim()).ToArray();

    /// <summary>
    /// Single both reads the run and asserts that the config holds exactly one saved run.
    /// </summary>
    private static JsonElement Run(string config) =>
        JsonDocument.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(config, "DungeonGuide"), "*.json").Single())).RootElement;

    // Explored keys are x*20_y*2_z*20.
    private static int[][] Explored(JsonElement run) =>
        run.GetProperty("visited").EnumerateArray().Select(k => k.GetString().Split('_').Select(int.Parse).ToArray()).ToArray();

    // A dump's pixels: the stand-in writes one IDAT of unfiltered RGBA rows, each after its filter byte.
    private static (byte, byte, byte, byte)[] Pixels(string png)
    {
        var bytes = File.ReadAllBytes(png);
        var rows = new MemoryStream();
        // 41 skips the 8-byte PNG signature, the 25-byte IHDR chunk and the IDAT chunk's 8-byte
        // length and type. Cutting 16 leaves out the IDAT CRC and the 12-byte IEND chunk, so only
        // the zlib stream is inflated.
        using (var z = new System.IO.Compression.ZLibStream(new MemoryStream(bytes, 41, bytes.Length - 41 - 16), System.IO.Compression.CompressionMode.Decompress))
            z.CopyTo(rows);
        var raw = rows.ToArray();
        // Pixel i of the 768 by 768 dump sits at i*4, plus one filter byte for each row up to and
        // including its own. For example, i = 768, the first pixel of row 1, is at 3072 + 1 + 1 =
        // 3074.
        return Enumerable.Range(0, 768 * 768).Select(i => i * 4 + 1 + i / 768)
            .Select(i => (raw[i], raw[i + 1], raw[i + 2], raw[i + 3])).ToArray();
    }

    [Fact]
    public void WalkingRevealsItsOwnFloorInSightAndASecondVisitKeepsIt()
    {
        // A wall at x 20 closes the east half; a thin floor overlooks a pit 3.5 m down, another floor.
        const string world = """
            dungeon Hall -2 4990 -2 42 5015 14
            room West -2 4990 -2 20 5005 14
            room East 20 4990 -2 42 5005 14
            box floor 0 4999.9 0 40 5000 6
            box pit 0 4996 6 40 4996.5 12
            box wall 20 4996 0 20.4 5004 12
            spawn 0 30 0
            enter 2 5000 2
            wait 12

            """;
        // The dump gets a unique name and is deleted once its pixels have been read.
        string png = Path.Combine(Path.GetTempPath(), "dungeonguide-visits-" + System.Guid.NewGuid().ToString("N") + ".png");
        // The player walks to x 14, z 5.5, near the thin floor's edge above the pit, before the
        // map is opened and dumped.
        HostHarness.Run(world + $"walk 14 5000 5.5\nwait 1\nmap open\nwait 1\ndump {png}\nquit\n", out var config);
        // The fogged map paints the visited room in its colour (124, 177, 117).
        Assert.Contains(Pixels(png), p => p == (124, 177, 117, 255));
        File.Delete(png);
        var run = Run(config);
        var keys = Explored(run);
        // Keys store y doubled, so the floor at 5000 gives 10000 and the pit at 4996.5 would give
        // 9993. No key below 10000 means the pit seen from above was never marked explored.
        Assert.DoesNotContain(keys, k => k[1] < 10000);
        // x is stored times 20, so the farthest explored key must fall between 18 m and the wall's
        // far face at 20.4 m; nothing beyond the wall counts.
        Assert.InRange(keys.Max(k => k[0]) / 20f, 18f, 20.4f);
        // Every visited room is a West one, and the next line requires at least one.
        Assert.All(run.GetProperty("visitedRooms").EnumerateArray(), v => Assert.StartsWith("West_", v.GetProperty("room").GetString()));
        Assert.NotEmpty(run.GetProperty("visitedRooms").EnumerateArray());
        // Back at the entrance, the far end walked before is still explored.
        Example.Program.Run(new StringReader(world + "quit\n"), new StringWriter(), config);
        // The farthest x explored in the first run is still in the saved run.
        Assert.InRange(Explored(Run(config)).Max(k => k[0]) / 20f, 18f, 20.4f);
    }

    [Fact]
    public void ExploreEntranceStopAndGoUpPlanRoutesTheHudDescribes()
    {
        // Stairs rise west along the north wall to a floor at 5004 over the west end.
        string stairs = string.Concat(Enumerable.Range(0, 10).Select(i =>
            $"box step{i} {13.2f - 0.8f * i:0.0} 5000 7 {14f - 0.8f * i:0.0} {5000.4f + 0.4f * i:0.0} 10\n"));
        // With z 2 the player enters at (2, 5000, 2). The shows follow F9, then F10 after the
        // walk, then Shift+F9, then Go up from the map's More buttons.
        var output = HostHarness.Run(Hall("box upper 0 5003.6 0 6 5004 10\n" + stairs, "2") + """
            key F9
            wait 1
            show
            walk 8 5000 3
            key F10
            wait 1
            show
            key LeftShift+F9
            show
            map open
            button More
            button Go up
            wait 1
            show
            quit
            """, out _);
        var navigation = Lines(output, "navigation:");
        // The second space-separated word is the goal: Explore, Entrance, None after Shift+F9, and
        // Floor after Go up.
        Assert.Equal(new[] { "Explore", "Entrance", "None", "Floor" }, navigation.Select(l => l.Split(' ')[1]));
        // Explore heads past the 10 m already seen from the entrance.
        Assert.InRange(float.Parse(navigation[0].Split(", ")[2].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 9f, 12f);
        var hud = Lines(output, "hud:");
        // The Explore hud gives a direction and a distance with two digits before the point, from
        // 10.0 to 19.9 m.
        Assert.Matches(@"^hud: Explore \| Right · 1\d\.\d m$", hud[0]);
        Assert.Equal("hud: Entrance | Turn around · 5.5 m", hud[1]);
        // With no goal, the hud line is empty.
        Assert.Equal("hud:", hud[2]);
        Assert.Matches(@"^hud: Go up · Floor \+1 \| \w+ · \d+\.\d m$", hud[3]);
    }

    [Fact]
    public void TheRouteAheadNamesTheClosedDoorTheObstacleAndABlockage()
    {
        // Walls at x 10 and 20, with a door and a pile of rocks in their gaps; the entrance is beyond both.
        var output = HostHarness.Run("""
            dungeon Vault -2 4990 -2 32 5010 12
            room Hall -2 4990 -2 32 5008 12
            box floor 0 4999 0 30 5000 10
            box wall1 10 5000 0 10.4 5003 4
            box wall2 10 5000 6 10.4 5003 10
            door Gate 10 5000 4 10.4 5003 6
            box wall3 20 5000 0 20.4 5003 4
            box wall4 20 5000 6 20.4 5003 10
            breakable Rocks 20 5000 4 20.4 5003 6 30 1
            spawn 0 30 0
            enter 26 5000 5
            wait 1
            spawn 4 5000 5
            give Pick tool 1
            wait 12
            key F10
            wait 2
            show
            opendoor Gate
            walk 15 5000 5
            wait 2
            show
            box crate 17 5000 3 17.4 5002 7
            wait 2
            show
            quit
            """, out _);
        // In order: the shut gate blocks the way to the entrance at x 26, then after opening it
        // and walking to x 15 the rocks are next, and once the crate appears at x 17 the hud
        // reports the route blocked even though the pick is held.
        Assert.Equal(new[] { "hud: Entrance | Open the door ahead", "hud: Entrance | Break the obstacle ahead", "hud: Entrance | Route blocked" },
            Lines(output, "hud:"));
    }

    [Fact]
    public void LocationsAreSavedCycledRenamedDeletedAndPlacedOnExploredMapFloor()
    {
        var output = HostHarness.Run(Hall("") + """
            key LeftAlt+F7
            walk 6 5000 5
            key LeftAlt+F7
            key LeftAlt+F8
            wait 1.5
            show
            key LeftAlt+LeftControl+F7
            key LeftAlt+F8
            key LeftAlt+LeftShift+F7
            type Start
            map open
            click 0.6 0.5 LeftAlt
            click 0.3 0.5 LeftAlt
            click 0.3 0.5
            click 0.3 0.5 LeftShift
            type Corner
            click 0.38 0.5 LeftAlt
            click 0.38 0.5 right
            quit
            """, out var config);
        // The notices pair with the keys and clicks in order, and Substring(9) drops "[Notice] ".
        // The name Location 2 is given out again after the first Location 2 was renamed Start, and
        // the Location 3 placed at 0.38 is deleted by the right click.
        Assert.Equal(new[] { "Location saved: Location 1", "Location saved: Location 2", "Location: Location 1", "Location deleted: Location 1",
            "Location: Location 2", "Location saved: Start", "Location saved: Location 2", "Location: Location 2", "Location saved: Corner",
            "Location saved: Location 3", "Location deleted: Location 3" }, Lines(output, "[Notice]").Select(l => l.Substring(9)));
        // Only the show after Alt+F8 prints a hud line, and it points back toward Location 1.
        Assert.Equal("hud: Location 1 | Turn around · 3.5 m", Lines(output, "hud:").Single());
        // Alt+click on fog (x 24) placed nothing; the map's location sits on the explored floor at x 11.25.
        Assert.Equal(new[] { "Start 6", "Corner 11.25" }, Run(config).GetProperty("waypoints").EnumerateArray()
            .Select(w => w.GetProperty("label").GetString() + " " + w.GetProperty("position").GetProperty("x").GetSingle()));
    }

    [Fact]
    public void AJumpAcrossAGapIsLearnedAndRoutedOnlyWithTheForceItTook()
    {
        // The near floor ends at x 8 and the far floor starts at x 10. The player, entering on the
        // far side, walks to its edge, jumps across, saves a location there and jumps back, so
        // reaching Location 1 needs the learned jump.
        var output = HostHarness.Run("""
            dungeon Pit -2 4990 -2 22 5010 12
            room Hall -2 4990 -2 22 5008 12
            box near 0 4999 0 8 5000 10
            box far 10 4999 0 20 5000 10
            spawn 0 30 0
            enter 16 5000 5
            wait 12
            walk 10.6 5000 3
            jump 7.4 5000 3
            wait 1
            key LeftAlt+F7
            jump 10.6 5000 3
            wait 2
            show
            jumpforce 7.5
            wait 2
            show
            jumpforce 8
            wait 2
            show
            quit
            """, out var config);
        // With a jump force of 7.5 the learned crossing is not offered, and at 8 it is offered
        // again.
        Assert.Equal(new[] { "hud: Location 1 | Jump across", "hud: Location 1 | No verified route", "hud: Location 1 | Jump across" },
            Lines(output, "hud:"));
        // The first stored traversal runs from x 10 to x 7.5 and records a jump force of 8.
        var proof = Run(config).GetProperty("traversals").EnumerateArray().First();
        Assert.Equal((10f, 7.5f, 8f), (proof.GetProperty("from").GetProperty("x").GetSingle(),
            proof.GetProperty("to").GetProperty("x").GetSingle(), proof.GetProperty("jumpForce").GetSingle()));
    }
}
