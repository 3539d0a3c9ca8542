/*
 * Each test drives the whole host from a text script: dungeon, room, box and chest lines build the
 * scene, and player commands follow. The output is captured and checked, along with the files the
 * host leaves in its config folder. HostHarness.Run hands back that folder through its out
 * parameter, and Again runs Program.Run again on the same folder. That lets a second host find the
 * saved run and the geometry cache the first one wrote. The helpers filter output lines by prefix,
 * locate the single cached geometry file and check its trailing SHA-256.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Xunit;

namespace DungeonGuide.Tests;

// Dungeon session, scan and floors, geometry cache and language, each run from the start command.
public class SessionTests
{
    /// <summary>
    /// Raising the pool's minimum worker and I/O threads to eight lets up to eight queued work
    /// items start at once, without waiting for the pool's gradual thread injection.
    /// </summary>
    public SessionTests() => System.Threading.ThreadPool.SetMinThreads(8, 8);

    // A floor of stone, a breakable slab and a flat hatch (a door) that carry the rest of it, and a chest.
    private const string Crypt = """
        dungeon Crypt -2 4995 -2 12 5010 12
        room Hall -2 4999 -2 12 5006 12
        box floor -2 4999 -2 6 5000 12
        breakable Slab 6 4999 -2 9 5000 12 30
        door Hatch 9 4999.8 -2 12 5000 12
        chest A 3 5000 5 1 Coins
        spawn 0 30 0

        """;

    // A second run of the host on the same config folder.
    private static string Again(string config, string script)
    {
        var output = new StringWriter();
        // Crypt is always prepended, so the second host rebuilds the same dungeon before running
        // the given commands.
        global::DungeonGuide.Example.Program.Run(new StringReader(Crypt + script), output, config);
        return output.ToString();
    }

    /// <summary>
    /// Splitting on '\n' alone can leave a trailing '\r' on each line, which is why callers Trim
    /// before comparing whole lines.
    /// </summary>
    private static string[] Lines(string output, string start) => output.Split('\n').Where(l => l.StartsWith(start)).ToArray();
    /// <summary>
    /// Single throws when the folder holds no geometry file or more than one, so every call also
    /// asserts there is exactly one cache file.
    /// </summary>
    private static string Geometry(string config) => Directory.GetFiles(Path.Combine(config, "DungeonGuide", "Geometry"), "*.geometry").Single();

    /// <summary>
    /// Treats the last 32 bytes as the SHA-256 of everything before them; a file shorter than 32
    /// bytes throws instead of returning false.
    /// </summary>
    private static bool Checksummed(byte[] file) => SHA256.HashData(file.AsSpan(0, file.Length - 32)).SequenceEqual(file[^32..]);

    [Fact]
    public void EnteringOpensTheRunLeavingSavesItAndTheNextEntryLoadsIt()
    {
        // The first show runs before entering and the second runs after spawn moves the player
        // out, so both print none. Aiming at chest A and pressing F7 marks it to collect, and
        // leaving writes the run file.
        var first = HostHarness.Run(Crypt + "wait 4\nshow\nenter 1 5000 1\nwait 2\naim A\nkey F7\nspawn 0 30 0\nwait 1\nshow\nquit\n", out var config);
        Assert.Equal(new[] { "session: none", "session: none" }, Lines(first, "session:").Select(l => l.Trim()));
        Assert.Contains("[Notice] Collect: Chest 1", first);
        var run = JsonDocument.Parse(File.ReadAllText(Path.Combine(config, "DungeonGuide", "1_Crypt_50_50025_50.json"))).RootElement;
        Assert.Equal(("1", "Crypt_50_50025_50"), (run.GetProperty("world").GetString(), run.GetProperty("dungeon").GetString()));
        Assert.True(run.GetProperty("chests")[0].GetProperty("collect").GetBoolean());

        // The loaded run reports the chest as already seen and still to collect, and switching to
        // world 2 ends the session.
        var second = Again(config, "enter 1 5000 1\nwait 1\nshow\nworld 2\nwait 1\nshow\nquit\n");
        var sessions = Lines(second, "session:");
        Assert.StartsWith("session: Crypt (Crypt_50_50025_50), floors", sessions[0]);
        Assert.Contains("chests Chest 1 (1× Coins, seen, to collect)", sessions[0]);
        Assert.Equal("session: none", sessions[1].Trim());
    }

    [Fact]
    public void APreviewScanThenTheFullScanFindTwoFloors()
    {
        // The upper box covers only half the floor at a higher level, so the full scan finds two
        // floor heights.
        var output = HostHarness.Run("""
            dungeon Tower -2 4995 -2 12 5012 12
            room Hall -2 4999 -2 12 5010 12
            box floor -2 4999 -2 12 5000 12
            box upper 6 5003.6 -2 12 5004 12
            spawn 0 30 0
            enter 1 5000 1
            wait 10
            show
            quit
            """, out _);
        // Keeps only the message after the "[Info: ...] " prefix so the four stages can be located
        // and ordered: bounds, preview progress, preview ready, complete.
        var log = Lines(output, "[Info:").Select(l => l.Split("] ")[1]).ToList();
        int bounds = log.FindIndex(l => l.StartsWith("Dungeon room bounds: size=(14.00, 11.00, 14.00)"));
        int preview = log.FindIndex(l => l.StartsWith("Scan progress: preview=True"));
        int ready = log.FindIndex(l => l.StartsWith("Scan preview ready: Tower_50_50035_50"));
        int complete = log.FindIndex(l => l.StartsWith("Scan complete: Tower_50_50035_50, nodes=176, floors=2, incomplete=False"));
        Assert.True(bounds >= 0 && bounds < preview && preview < ready && ready < complete, string.Join("\n", log));
        Assert.Contains("floors 2 [5000.0, 5004.0], nodes 176", output);
    }

    [Fact]
    public void AFullScanIsCachedRestoredAndRescannedWhenTheFloorChanges()
    {
        // The player leaves and re-enters within one host, so the second entry takes the in-memory
        // geometry and only one scan completes.
        var first = HostHarness.Run(Crypt + "enter 1 5000 1\nwait 10\nspawn 0 30 0\nwait 1\nenter 1 5000 1\nwait 2\nquit\n", out var config);
        Assert.Contains("Dungeon geometry reused from memory: Crypt_50_50025_50", first);
        Assert.Single(Lines(first, "[Info:"), l => l.Contains("Scan complete"));
        Assert.Matches("^[0-9a-f]{64}$", Path.GetFileNameWithoutExtension(Geometry(config)));
        Assert.True(Checksummed(File.ReadAllBytes(Geometry(config))));

        // The second host restores geometry from disk without scanning, and then both breaking
        // Slab and opening Hatch trigger a rescan.
        var second = Again(config, "enter 1 5000 1\nwait 3\nshow\ndestroy Slab\nwait 4\nopendoor Hatch\nwait 6\nshow\nquit\n");
        Assert.Contains("Dungeon geometry restored from disk: Crypt_50_50025_50", second);
        // The echoed "> destroy Slab" command marks the point after which scans are counted.
        var scans = second.Split('\n').SkipWhile(l => !l.StartsWith("> destroy Slab")).Where(l => l.Contains("Scan complete")).ToArray();
        // Equal counts show that no scan completed before the destroy command, so the restore
        // alone did not scan.
        Assert.Equal(scans.Length, Lines(second, "[Info:").Count(l => l.Contains("Scan complete")));
        Assert.Equal(2, scans.Length);
        var nodes = scans.Select(l => int.Parse(l.Split("nodes=")[1].Split(',')[0])).ToArray();
        // The scan after the hatch opens finds fewer nodes than the scan after the slab broke.
        Assert.True(nodes[0] > nodes[1], string.Join("\n", scans));
        // The rescan replaced the stale file.
        var file = File.ReadAllBytes(Geometry(config));
        // The reader receives the file without its 32-byte checksum and keyed by its file name;
        // its node count must match the latest rescan.
        var read = GeometryCacheReader.Read(new MemoryStream(file[..^32]), Path.GetFileNameWithoutExtension(Geometry(config)));
        Assert.Equal(nodes[1], read.Graph.Nodes.Count);
        Assert.False(File.Exists(Geometry(config) + ".stale"));
    }

    [Fact]
    public void TextsFollowTheGamesLanguage()
    {
        // With no dungeon lines the host falls back to a manual area. F7 with no chest targeted
        // gives the same notice once in Czech and once in English after the switch.
        var output = HostHarness.Run("""
            language Czech
            box floor 100 3999 100 110 4000 110
            spawn 104 4000 104
            wait 6
            key F7
            map open
            show
            language English
            key F7
            quit
            """, out _);
        Assert.Contains("session: Ruční oblast (manual_640_39680_640, manual)", output);
        Assert.Contains("[Patro nahoru]", output);
        Assert.Equal(new[] { "[Notice] Nejdřív otevři truhlu nebo na ni zamiř", "[Notice] Open or aim at a chest first" },
            Lines(output, "[Notice]").Select(l => l.Trim()));
    }

    [Fact]
    public void AnUnreadableRunRunsReadOnlyAndStaysUntouched()
    {
        // A fresh folder with a unique name holds only a run file that cannot be parsed as JSON.
        var config = Path.Combine(Path.GetTempPath(), "dungeonguide-" + Guid.NewGuid().ToString("N"));
        var folder = Directory.CreateDirectory(Path.Combine(config, "DungeonGuide")).FullName;
        File.WriteAllText(Path.Combine(folder, "1_Crypt_50_50025_50.json"), "not json {");
        // Aiming, marking a chest, waiting and leaving would all normally write the run.
        var output = Again(config, "enter 1 5000 1\nwait 2\naim A\nkey F7\nwait 16\nshow\nspawn 0 30 0\nwait 1\nquit\n");
        Assert.Contains("[Notice] Saved run is unreadable; running read-only", output);
        Assert.Contains("(Crypt_50_50025_50, read-only)", output);
        // The folder still holds exactly that one file with its original text, so nothing was
        // saved or replaced.
        Assert.Equal("not json {", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
    }

    [Fact]
    public void ACorruptedGeometryFileIsKeptAsideAndRescanned()
    {
        HostHarness.Run(Crypt + "enter 1 5000 1\nwait 10\nquit\n", out var config);
        var bytes = File.ReadAllBytes(Geometry(config));
        // Flipping bits in one byte breaks the trailing checksum without changing the file's
        // length.
        bytes[200] ^= 0x55;
        File.WriteAllBytes(Geometry(config), bytes);
        var output = Again(config, "enter 1 5000 1\nwait 10\nquit\n");
        Assert.Contains("Cannot restore dungeon geometry; scanning automatically: System.IO.InvalidDataException", output);
        Assert.Contains("Scan complete: Crypt_50_50025_50", output);
        // The corrupted file is kept byte for byte under an ".invalid." name, while a newly
        // scanned file with a valid checksum takes its place.
        var kept = Directory.GetFiles(Path.GetDirectoryName(Geometry(config)), "*.geometry.invalid.*");
        Assert.NotEmpty(kept);
        Assert.All(kept, k => Assert.Equal(bytes, File.ReadAllBytes(k)));
        Assert.True(Checksummed(File.ReadAllBytes(Geometry(config))));
    }
}
