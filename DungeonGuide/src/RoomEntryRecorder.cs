using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Directly walked into a known room: records that visit the proximity
/// recorder would otherwise miss.
/// 
/// NOT RESPONSIBLE FOR: layer/coverage recording (RoomVisitRecorder).
/// </summary>
internal static class RoomEntryRecorder
{
  public static void Track(DungeonSession session, Vector3 player)
  {
    foreach (var room in session.Area.RoomVolumes)
    {
      if (!room.Contains(player)) continue;
      var local = room.Local(player);
      // A visit in the same room within 1.2 m of height counts as recorded, so one visit is kept
      // per height band. Overlapping rooms each get their own visit.
      if (session.Data.visitedRooms.Exists(visit =>
              visit != null && visit.room == room.Id &&
              Mathf.Abs(visit.local.y - local.y) < 1.2f))
        continue;
      session.Data.visitedRooms.Add(new RoomVisit { room = room.Id, local = local });
    }
  }
}
