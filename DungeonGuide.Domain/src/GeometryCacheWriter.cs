/*
 * Serializes a CachedGeometry into an in-memory buffer in the field order GeometryCacheReader.Read
 * expects, so both must change together. Encode is a lazy iterator: nothing is written until it is
 * enumerated. Each level, landing, node header and edge yields one step, so a caller can spread
 * the work across frames. The writer is flushed only when enumeration ends, so Payload and Length
 * are complete only after Encode has been enumerated to the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DungeonGuide
{
    /// <summary>Serializes one validated geometry snapshot. It never touches the file system.</summary>
    internal sealed class GeometryCacheWriter : IDisposable
    {
        /// <summary>
        /// Wraps _stream, which its field initializer creates before the constructor assigns this
        /// writer.
        /// </summary>
        private readonly BinaryWriter _writer;
        private int _edges;
        private readonly MemoryStream _stream = new MemoryStream();

        public byte[] Payload { get { return _stream.ToArray(); } }
        public long Length { get { return _stream.Length; } }

        public GeometryCacheWriter()
        {
            _writer = new BinaryWriter(_stream);
        }

        /// <summary>
        /// The header, including the node and level counts, is written when enumeration first
        /// starts, not when Encode is called.
        /// </summary>
        public IEnumerable<byte> Encode(string key, CachedGeometry geometry)
        {
            WriteHeader(key, geometry);
            foreach (byte step in WriteLevels(geometry)) yield return step;
            foreach (byte step in WriteLandings(geometry)) yield return step;
            foreach (byte step in WriteGraph(geometry)) yield return step;
            _writer.Flush();
        }

        private IEnumerable<byte> WriteLevels(CachedGeometry geometry)
        {
            foreach (float level in geometry.Layout.Levels)
            {
                _writer.Write(level);
                yield return 0;
            }
        }

        private IEnumerable<byte> WriteLandings(CachedGeometry geometry)
        {
            _writer.Write(geometry.Layout.LandingNodes.Count);
            foreach (int node in geometry.Layout.LandingNodes)
            {
                _writer.Write(node);
                yield return 0;
            }
        }

        private IEnumerable<byte> WriteGraph(CachedGeometry geometry)
        {
            foreach (NavNode node in geometry.Graph.Nodes)
            {
                foreach (byte step in WriteNode(node)) yield return step;
            }
        }

        private void WriteHeader(string key, CachedGeometry geometry)
        {
            GeometryCacheFormat.WriteText(_writer, "ValheimDungeonGeometry");
            _writer.Write(GeometryCacheFormat.Version);
            GeometryCacheFormat.WriteText(_writer, key);
            _writer.Write(geometry.Spacing);
            _writer.Write(geometry.Complete);
            _writer.Write(geometry.Truncated);
            _writer.Write(geometry.Entrance != null);
            if (geometry.Entrance != null)
                GeometryCacheFormat.WritePoint(_writer, geometry.Entrance.Value);
            // Counts pass through the same GeometryCacheFormat limits the reader checks, keeping
            // written counts within what the reader bounds.
            _writer.Write(GeometryCacheFormat.Count(geometry.Graph.Nodes.Count, GeometryCacheFormat.MaxNodes));
            _writer.Write(GeometryCacheFormat.Count(geometry.Layout.Levels.Count, GeometryCacheFormat.MaxFloors));
        }

        private IEnumerable<byte> WriteNode(NavNode node)
        {
            GeometryCacheFormat.WritePoint(_writer, node.Position);
            _writer.Write(node.Flat);
            _writer.Write(node.Floor);
            NavEdge[] edges = node.Edges
                .Select(edge => new NavEdge(edge.To, edge.Kind, edge.Verified, edge.Obstacle))
                .ToArray();
            // A running edge total across every node written so far, bounded by MaxEdges in the
            // same way the reader bounds each node's fan.
            _edges = GeometryCacheFormat.Count(_edges + edges.Length, GeometryCacheFormat.MaxEdges);
            _writer.Write(edges.Length);
            yield return 0;
            foreach (NavEdge edge in edges)
            {
                _writer.Write(edge.To);
                _writer.Write((byte)edge.Kind);
                // Stores true only for verified Ground and Stairs passages, matching what the
                // reader keeps.
                _writer.Write(edge.Verified && (edge.Kind == PassageKind.Ground ||
                                                edge.Kind == PassageKind.Stairs));
                GeometryCacheFormat.WriteText(_writer, edge.Obstacle);
                yield return 0;
            }
        }

        public void Dispose()
        {
            // Disposing the BinaryWriter also disposes the MemoryStream it wraps.
            _writer.Dispose();
        }
    }
}
