/*
 * Describes one square tile of a size-by-size grid cut into tiles numbered row by row, plus a halo
 * border on every side. Local coordinates cover the haloed buffer, and WorldX and WorldY map them
 * back to grid cells.
 */
using System;

namespace DungeonGuide {
  /// <summary>Owns one square tile transform and visitor halo contract.</summary>
  internal readonly struct FogTileRegion {
    private readonly int _x,_y,_width,_height,_halo;

    public FogTileRegion(int size,int tile,int tileSize,int halo) {
      // With size 10 and tileSize 4 there are 3 columns, and tile 5 starts at x=8, y=4. Its width
      // is min(4,2)=2.
      int columns=(size+tileSize-1)/tileSize;_x=tile%columns*tileSize;_y=tile/columns*tileSize;
      _width=Math.Min(tileSize,size-_x);_height=Math.Min(tileSize,size-_y);_halo=halo;
      TotalTiles=columns*columns;
    }
    public int X { get { return _x; } }
    public int Y { get { return _y; } }
    public int Width { get { return _width; } }
    public int Height { get { return _height; } }
    public int TotalTiles { get; }
    public int Stride { get { return _width+_halo*2; } }
    public int Rows { get { return _height+_halo*2; } }
    /// <summary>
    /// This is not clamped, so halo cells can map below 0 or past size.
    /// </summary>
    public int WorldX(int x) { return _x+x-_halo; }
    public int WorldY(int y) { return _y+y-_halo; }
    public bool ContainsInterior(int x,int y) { return x>=_halo && x<_halo+_width && y>=_halo && y<_halo+_height; }
  }
}
