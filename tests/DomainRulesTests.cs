/*
 * These are unit checks of domain rules that need no host. They cover how WaypointRegistry cycles,
 * renames and removes waypoints, how SaveMigration checks saved waypoints, and how the PassageKind
 * aliases resolve to one value and one route price.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Xunit;

namespace DungeonGuide.Tests;

public class WaypointRegistryTests
{
    [Fact]
    public void AddNextRenameRemoveKeepTheListAndIds()
    {
        var list = new List<WaypointRecord>();
        var registry = new WaypointRegistry(list);
        // On an empty registry, Next(null) gives null rather than throwing.
        Assert.Null(registry.Next(null));
        var a = registry.Add(new Point(1, 0, 1), "A");
        var b = registry.Add(new Point(2, 0, 2), "B");
        Assert.NotEqual(a.id, b.id);
        // Next(null) starts from the first waypoint added, Next(a) moves on to b, and Next(b)
        // wraps round to a.
        Assert.Same(a, registry.Next(null));
        Assert.Same(b, registry.Next(a));
        Assert.Same(a, registry.Next(b));
        // A label of only spaces is refused and the old label stays, while a padded label is
        // trimmed before it is stored.
        Assert.False(registry.Rename(a, "  "));
        Assert.Equal("A", a.label);
        Assert.True(registry.Rename(a, " Camp "));
        Assert.Equal("Camp", a.label);
        registry.Remove(a);
        // Once a is removed, the single waypoint left is its own next.
        Assert.Same(b, registry.Next(b));
    }

    [Fact]
    public void MigrationRejectsInvalidAndRepeatedLocations()
    {
        var repeated = new SavedRun { waypoints = { new WaypointRecord { id = "x", label = "A" }, new WaypointRecord { id = "x", label = "B" } } };
        // Two waypoints that share the id x make Upgrade throw, and so does a blank label. A valid
        // run comes back as the same instance, not a copy.
        Assert.Throws<System.InvalidOperationException>(() => new SaveMigration().Upgrade(repeated));
        var blank = new SavedRun { waypoints = { new WaypointRecord { id = "x", label = "" } } };
        Assert.Throws<System.InvalidOperationException>(() => new SaveMigration().Upgrade(blank));
        var fine = new SavedRun { waypoints = { new WaypointRecord { id = "x", label = "A" } } };
        Assert.Same(fine, new SaveMigration().Upgrade(fine));
    }
}

public class PassageKindTests
{
    [Fact]
    public void CandidateNamesShareTheMeaningThatRoutingAndTheCacheUse()
    {
        // Each pair compares equal, so the candidate names are aliases of one value rather than
        // separate kinds.
        Assert.Equal(PassageKind.Jump, PassageKind.JumpUp);
        Assert.Equal(PassageKind.Jump, PassageKind.NonAuthoritativeJump);
        Assert.Equal(PassageKind.Drop, PassageKind.JumpDown);
        Assert.Equal(PassageKind.Drop, PassageKind.OneWayDrop);
        Assert.Equal(PassageKind.Walk, PassageKind.FloorTraversal);
        Assert.Equal(PassageKind.Stairs, PassageKind.FloorChange);
        // A scanned jump-up candidate is priced as a jump once verified.
        Assert.Equal(15f, new RoutePolicy().Penalty(new NavEdge(1, PassageKind.JumpUp, true)));
    }
}
