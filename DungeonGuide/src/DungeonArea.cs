using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// The region a session maps: the game's dungeon with its rooms, or a manual area around the
/// player. Entrance is where the player was seen arriving, when ObservedEntrance is set.
/// </summary>
internal sealed class DungeonArea
{
    public string Id;
    public string Label;
    public bool IsManual;
    public Bounds Bounds;
    public Bounds[] Rooms = [];
    public DungeonRoom[] RoomVolumes = [];
    public Point? Entrance;
    public bool ObservedEntrance;
}
