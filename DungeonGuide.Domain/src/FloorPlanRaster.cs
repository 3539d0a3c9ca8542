/*
 * Holds the grid for one floor plan. Owners store node index plus one per cell, with 0 meaning
 * empty, and Boundary marks outline cells. Connections, Features and StairGroups collect the
 * builder's output. X and Y map world x and z to grid units, with Center at the middle and Span
 * world units across Size cells.
 */
using System.Collections.Generic;

namespace DungeonGuide {
  /// <summary>Owns one floor's immutable grid data and its world-to-grid transform.</summary>
  internal sealed class FloorPlanRaster {
    public FloorPlanRaster(int size, int floor, Point center, float span) {
      // The negated comparison also rejects a NaN span.
      if (size<2 || !(span>0f)) throw new System.ArgumentOutOfRangeException(nameof(size));
      Size=size; Floor=floor; Center=center; Span=span;
      Owners=new int[size*size]; Boundary=new bool[size*size];
    }
    public NavGraph Graph { get; internal set; }
    public int Size { get; }
    public int Floor { get; }
    public Point Center { get; }
    public float Span { get; }
    public int[] Owners { get; }
    public bool[] Boundary { get; }
    public List<int> Features { get; } = new List<int>();
    public List<StairMarkerGroup> StairGroups { get; } = new List<StairMarkerGroup>();
    public HashSet<(int owner,int connection)> Connections { get; } = new HashSet<(int,int)>();
    /// <summary>
    /// With Size 100, Span 50 and Center.x 10: x=10 maps to 50, and x=35 maps to 100, one past the
    /// last cell.
    /// </summary>
    public float X(float x) { return ((x-Center.x)/Span+0.5f)*Size; }
    public float Y(float z) { return ((z-Center.z)/Span+0.5f)*Size; }
    /// <summary>
    /// Returns -1 outside the grid, and also for empty cells, since 0 minus 1 is -1.
    /// </summary>
    public int NodeAt(Point point) { int x=(int)System.Math.Floor(X(point.x)), y=(int)System.Math.Floor(Y(point.z)); return x>=0 && y>=0 && x<Size && y<Size ? Owners[y*Size+x]-1 : -1; }
  }
}
