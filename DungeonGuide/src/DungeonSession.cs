using System.Collections.Generic;

namespace DungeonGuide
{
    // Keeps world scan state separate from UI state and weather transients while the underlying scan remains valid.
    internal sealed class DungeonSession
    {
        public DungeonArea Area;
        public SavedRun Data;
        public readonly Exploration Exploration = new Exploration();
        public readonly Exploration OverviewExploration = new Exploration();
        public readonly Exploration VisitedRoomCoverage = new Exploration();
        public ScanResult Scan;
        /// <summary>
        /// Floor heights in world y. Indices into this list are the floor numbers used by the view
        /// and by navigation.
        /// </summary>
        public List<float> Floors = new List<float>();
        public FloorLayout Layout = new FloorLayout();
        public ChestRegistry Chests;
        public string GeometryCacheKey { get; set; }
        public bool GeometryDirty { get; set; }
        /// <summary>
        /// Incremented on each mutation passed to Invalidate.
        /// </summary>
        public int GeometryMutationVersion { get; set; }
        // Scanning allows partial units for fail-safe room exploration; navigation requires a strict passable graph.
        public bool Scanning;
        public bool HasPartialGeometry;
        public bool NavigationReady;
        public bool ReadOnly;
        public int GeometryRevision;
        /// <summary>
        /// Set by invalidation and by a cache-key change, and used to decide whether a restored
        /// session still needs scanning.
        /// </summary>
        public bool GeometryNeedsScan;
    }
}
