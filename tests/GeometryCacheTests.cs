/*
 * A small navigation graph and floor layout are written through GeometryCacheWriter under one key
 * and read back with GeometryCacheReader. The tests then check that a payload with a raised
 * version, or one read with another key, is refused. Encode drives the writer's step-by-step
 * encoding to its end before it takes the bytes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DungeonGuide.Tests;

public class GeometryCacheTests
{
    const string Key = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";

    static byte[] Encode(CachedGeometry geometry)
    {
        using var writer = new GeometryCacheWriter();
        // Encode yields as it works; the empty loop runs it to the end, and only after that does
        // Payload hold the whole payload.
        foreach (byte step in writer.Encode(Key, geometry)) { }
        return writer.Payload;
    }

    static CachedGeometry Sample()
    {
        var graph = new NavGraph();
        graph.Nodes.Add(new NavNode(new Point(0, 0, 0)) { Floor = 0 });
        // The false second argument makes this the only node that reads back with Flat false.
        graph.Nodes.Add(new NavNode(new Point(1.25f, 0, 0), false) { Floor = 0 });
        graph.Nodes.Add(new NavNode(new Point(1.25f, 4, 0)) { Floor = 1 });
        graph.Nodes[0].Edges.Add(new NavEdge(1, PassageKind.Ground, true));
        graph.Nodes[1].Edges.Add(new NavEdge(2, PassageKind.Breakable, false, "Rock"));
        var layout = new FloorLayout();
        layout.Levels.AddRange(new[] { 0f, 4f });
        layout.LandingNodes.Add(2);
        return new CachedGeometry(graph, layout) { Spacing = 1.25f, Complete = true, Truncated = false, Entrance = new Point(1, 2, 3) };
    }

    [Fact]
    public void WrittenGeometryReadsBackEqual()
    {
        CachedGeometry read = GeometryCacheReader.Read(new MemoryStream(Encode(Sample())), Key);
        Assert.Equal(1.25f, read.Spacing);
        Assert.True(read.Complete && !read.Truncated);
        Assert.Equal(new Point(1, 2, 3), read.Entrance);
        Assert.Equal(new[] { 0f, 4f }, read.Layout.Levels);
        Assert.Equal(new[] { 2 }, read.Layout.LandingNodes);
        // Keys scale x and z by 20 and y by 2, so x 1.25 becomes 25 and y 4 becomes 8, giving
        // 25_8_0.
        Assert.Equal(new[] { "0_0_0", "25_0_0", "25_8_0" }, read.Graph.Nodes.Select(n => n.Key));
        Assert.Equal(new[] { true, false, true }, read.Graph.Nodes.Select(n => n.Flat));
        Assert.Equal(new[] { 0, 0, 1 }, read.Graph.Nodes.Select(n => n.Floor));
        NavEdge edge = Assert.Single(read.Graph.Nodes[1].Edges);
        // The unverified Breakable edge keeps its target, kind, verified flag and obstacle name
        // across the round trip.
        Assert.Equal((2, PassageKind.Breakable, false, "Rock"), (edge.To, edge.Kind, edge.Verified, edge.Obstacle));
        Assert.True(Assert.Single(read.Graph.Nodes[0].Edges).Verified);
    }

    [Fact]
    public void NewerVersionAndOtherKeyAreRejected()
    {
        byte[] payload = Encode(Sample());
        // The version follows the signature: a 4-byte length and 22 UTF-8 bytes.
        byte[] newer = (byte[])payload.Clone();
        // 4 + 22 puts the byte after the signature at offset 26; writing 2 there makes the reader
        // throw NotSupportedException.
        newer[26] = 2;
        Assert.Throws<NotSupportedException>(() => GeometryCacheReader.Read(new MemoryStream(newer), Key));
        // Replacing every 0 in the key gives a different key, and the untouched payload then fails
        // with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => GeometryCacheReader.Read(new MemoryStream(payload), Key.Replace('0', 'f')));
    }
}
