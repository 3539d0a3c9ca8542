using System;
using System.Threading;

namespace DungeonGuide
{
    /// <summary>
    /// Runs off the main thread: detects the floors of a finished scan and encodes it for the disk
    /// cache under the key, spacing and entrance fixed when the scan finished.
    /// </summary>
    internal sealed class GeometryCachePreparation
    {
        readonly string _key;
        readonly float _spacing;
        readonly bool _incomplete;
        readonly Point? _entrance;

        public GeometryCachePreparation(string key, float spacing, bool incomplete, Point? entrance)
        {
            _key = key; _spacing = spacing; _incomplete = incomplete; _entrance = entrance;
        }

        /// <summary>Null when there is nothing to keep or the encoding failed.</summary>
        public byte[] Payload { get; private set; }
        public Exception Error { get; private set; }

        /// <summary>
        /// A detection failure ends the analysis; an encoding failure only keeps the map from the
        /// disk. Empty and floorless scans are never kept, as the reader would reject them.
        /// </summary>
        public FloorLayout Analyze(FloorDetector detector, NavGraph graph, CancellationToken cancellation)
        {
            FloorLayout layout = detector.Detect(graph, _spacing, cancellation);
            if (graph.Nodes.Count == 0 || layout.Levels.Count == 0) return layout;
            try
            {
                var geometry = new CachedGeometry(graph, layout)
                { Spacing = _spacing, Truncated = _incomplete, Complete = true, Entrance = _entrance };
                using (var writer = new GeometryCacheWriter())
                {
                    foreach (byte step in writer.Encode(_key, geometry)) cancellation.ThrowIfCancellationRequested();
                    Payload = writer.Payload;
                }
            }
            catch (Exception error) when (!(error is OperationCanceledException)) { Error = error; }
            return layout;
        }
    }
}
