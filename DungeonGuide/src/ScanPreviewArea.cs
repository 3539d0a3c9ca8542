using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Selects the observation window an area uses while its first scan is
/// underway: the compatible area record anchored to the player's current
/// position, by delegating the spatial decision to ScanPreviewRegion.
/// 
/// NOT RESPONSIBLE FOR: deciding which area a location belongs to, or the
/// finished (persisted) scan area.
/// </summary>
internal static class ScanPreviewArea
{
  public static DungeonArea Create(DungeonSession session)
  {
    var player = Player.m_localPlayer;
    // A preview exists only before the first scan and with a local player; otherwise the result is
    // null.
    if (session.Scan != null || !player) return null;
    var area = session.Area;
    var region = ScanPreviewRegion.Create(UnityPoints.P(area.Bounds.min),
                                          UnityPoints.P(area.Bounds.max),
                                          UnityPoints.P(
                                              player.transform.position));
    // A null region means no preview window at this position.
    if (region == null) return null;
    var bounds = new Bounds();
    bounds.SetMinMax(UnityPoints.V(region.Minimum),
                     UnityPoints.V(region.Maximum));
    // Identity, rooms and entrances are copied unchanged. Only Bounds is replaced by the region.
    return new DungeonArea {
      Id = area.Id,
      Label = area.Label,
      IsManual = area.IsManual,
      Bounds = bounds,
      Rooms = area.Rooms,
      RoomVolumes = area.RoomVolumes,
      Entrance = area.Entrance,
      ObservedEntrance = area.ObservedEntrance
    };
  }
}
