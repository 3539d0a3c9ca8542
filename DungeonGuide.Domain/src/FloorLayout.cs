/*
 * Floor detection result: level heights indexed by node Floor, and the graph indices of landing
 * nodes.
 */
using System.Collections.Generic;

namespace DungeonGuide
{
    public sealed class FloorLayout
    {
        public List<float> Levels { get; } = new List<float>();
        public HashSet<int> LandingNodes { get; } = new HashSet<int>();
    }
}
