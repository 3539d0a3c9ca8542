/*
 * Rebuilds a CachedGeometry from a binary cache stream in a fixed order: signature, version and
 * identity key, then the scan header, node count, floor levels, landing indices, and each node
 * with its outgoing passages. Every count is bounded by a GeometryCacheFormat limit or by the node
 * count. Every node, floor and passage index is checked against what was already read, so a
 * corrupt or mismatched file throws instead of producing partial geometry. The order matches what
 * GeometryCacheWriter emits, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DungeonGuide
{
    /// <summary>Returns complete geometry only after validating every field and reference.</summary>
    internal static class GeometryCacheReader
    {
        public static CachedGeometry Read(Stream stream, string key,
                                          System.Threading.CancellationToken cancellation = default)
        {
            // Disposing the BinaryReader also disposes the stream it wraps, so the caller's stream
            // is closed when Read returns or throws.
            using (var reader = new BinaryReader(stream))
            {
                string signature = GeometryCacheFormat.ReadText(reader);
                int version = reader.ReadInt32();
                // A foreign signature or an older version is treated as bad data, while a newer
                // version raises NotSupportedException, so callers can tell a file to discard from
                // one to keep.
                if (signature != "ValheimDungeonGeometry" || version < GeometryCacheFormat.Version)
                    throw new InvalidDataException("Unsupported dungeon geometry cache format.");
                if (version > GeometryCacheFormat.Version)
                    throw new NotSupportedException("The geometry cache requires a newer plugin; preserve the file.");
                // The stored key must equal the caller's key exactly, so a cache written for
                // another identity is rejected before any geometry is parsed.
                if (GeometryCacheFormat.ReadText(reader) != key)
                    throw new InvalidDataException("Dungeon geometry cache identity does not match.");
                CachedGeometry geometry = ReadHeader(reader);
                // The node count is read before the layout because landing indices and per-node
                // floor indices are validated against it.
                int nodes = GeometryCacheFormat.Count(reader.ReadInt32(), GeometryCacheFormat.MaxNodes);
                ReadLayout(reader, geometry.Layout, nodes);
                ReadGraph(reader, geometry, nodes, cancellation);
                // Requires a seekable stream; bytes left after the last node mean the layout
                // disagrees with the writer.
                if (stream.Position != stream.Length)
                    throw new InvalidDataException("Dungeon geometry cache has unexpected trailing data.");
                return geometry;
            }
        }

        private static CachedGeometry ReadHeader(BinaryReader reader)
        {
            // Spacing must be finite and between 0.75 and 3 inclusive, so 0.5 or 4 is rejected.
            float spacing = GeometryCacheFormat.Finite(reader.ReadSingle());
            if (spacing < 0.75f || spacing > 3f)
                throw new InvalidDataException("Unsupported cached scan spacing.");
            var geometry = new CachedGeometry()
            {
                Spacing = spacing,
                Complete = reader.ReadBoolean(),
                Truncated = reader.ReadBoolean()
            };
            // A boolean flag precedes the optional entrance point; when it is false, Entrance
            // stays unset.
            if (reader.ReadBoolean())
                geometry.Entrance = GeometryCacheFormat.ReadPoint(reader);
            return geometry;
        }

        private static void ReadLayout(BinaryReader reader, FloorLayout layout, int nodes)
        {
            int levels = GeometryCacheFormat.Count(reader.ReadInt32(), GeometryCacheFormat.MaxFloors);
            if (levels == 0 && nodes > 0)
                throw new InvalidDataException("Cached nodes have no floor layout.");
            for (int i = 0; i < levels; i++)
            {
                float level = GeometryCacheFormat.Finite(reader.ReadSingle());
                // Levels must be non-decreasing: 1, 1, 4 passes and 1, 4, 2 fails.
                if (i > 0 && level < layout.Levels[i - 1])
                    throw new InvalidDataException("Cached floor levels are not ordered by elevation.");
                layout.Levels.Add(level);
            }
            ReadLandings(reader, layout, nodes);
        }

        private static void ReadLandings(BinaryReader reader, FloorLayout layout, int nodes)
        {
            // There can be no more landings than nodes, and each landing must be a valid node
            // index that appears only once, enforced through the set's Add result.
            int landings = GeometryCacheFormat.Count(reader.ReadInt32(), nodes);
            for (int i = 0; i < landings; i++)
            {
                if (!layout.LandingNodes.Add(GeometryCacheFormat.Node(reader.ReadInt32(), nodes)))
                    throw new InvalidDataException("Duplicate cached floor landing.");
            }
        }

        private static void ReadGraph(BinaryReader reader, CachedGeometry geometry, int count,
                                      System.Threading.CancellationToken cancellation)
        {
            int edges = 0;
            for (int i = 0; i < count; i++)
            {
                cancellation.ThrowIfCancellationRequested();
                var node = new NavNode(GeometryCacheFormat.ReadPoint(reader), reader.ReadBoolean())
                {
                    Floor = GeometryCacheFormat.Node(reader.ReadInt32(), geometry.Layout.Levels.Count)
                };
                // The edge budget is shared by all nodes: each fan is bounded by what earlier
                // nodes left of MaxEdges.
                int fan = GeometryCacheFormat.Count(reader.ReadInt32(), GeometryCacheFormat.MaxEdges - edges);
                edges += fan;
                ReadEdges(reader, node, i, fan, count, cancellation);
                geometry.Graph.Nodes.Add(node);
            }
        }

        private static void ReadEdges(BinaryReader reader, NavNode node, int source, int count,
                                      int nodes, System.Threading.CancellationToken cancellation)
        {
            var seen = new HashSet<int>();
            for (int e = 0; e < count; e++)
            {
                cancellation.ThrowIfCancellationRequested();
                int to = GeometryCacheFormat.Node(reader.ReadInt32(), nodes);
                if (to == source || !seen.Add(to))
                    throw new InvalidDataException("Duplicate or self-referencing cached passage.");
                var kind = (PassageKind)reader.ReadByte();
                if (!Enum.IsDefined(typeof(PassageKind), kind))
                    throw new InvalidDataException("Unknown cached passage kind.");
                // The verified flag survives only on Ground and Stairs passages; for other kinds a
                // stored true is read and dropped.
                bool verified = reader.ReadBoolean() &&
                                (kind == PassageKind.Ground || kind == PassageKind.Stairs);
                // An empty obstacle string comes back as a null Obstacle.
                string obstacle = GeometryCacheFormat.ReadText(reader);
                node.Edges.Add(new NavEdge(to, kind, verified,
                                           obstacle.Length == 0 ? null : obstacle));
            }
        }
    }
}
