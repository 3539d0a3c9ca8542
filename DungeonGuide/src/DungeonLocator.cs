using System.Linq;
using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// Finds the area around a position: the game's dungeon whose box holds it, with the entrance the
/// player was seen arriving through when that lies inside; in an interior with no dungeon, a manual
/// area on a fixed 64 m grid cell, so the same place gives the same id; null outdoors.
/// </summary>
internal sealed class DungeonLocator
{
    private const float Cell = 64f;
    private readonly GuideText _text;
    private readonly DungeonEntranceRecorder _entrances;

    public DungeonLocator(GuideText text, DungeonEntranceRecorder entrances)
    {
        _text = text;
        _entrances = entrances;
    }

    public DungeonArea Locate(Vector3 position)
    {
        foreach (var dungeon in Object.FindObjectsByType<DungeonGenerator>(FindObjectsSortMode.None))
        {
            var bounds = new Bounds(dungeon.transform.position, dungeon.m_size);
            if (bounds.Contains(position)) return Dungeon(dungeon, bounds);
        }
        return Character.InInterior(position) ? Manual(position) : null;
    }

    private DungeonArea Dungeon(DungeonGenerator dungeon, Bounds bounds)
    {
        var rooms = dungeon.m_rooms.Where(room => room).Select(room => new DungeonRoom(room)).ToArray();
        Vector3? arrival = _entrances.Arrival;
        bool observed = arrival.HasValue && bounds.Contains(arrival.Value);
        // The name and rounded position are the same each time the world loads the dungeon.
        return new DungeonArea
        {
            Id = dungeon.name + "_" + UnityPoints.PositionId(dungeon.transform.position),
            Label = dungeon.name,
            Bounds = bounds,
            Rooms = rooms.Select(room => room.Bounds).ToArray(),
            RoomVolumes = rooms,
            Entrance = observed ? UnityPoints.P(arrival.Value) : null,
            ObservedEntrance = observed
        };
    }

    private DungeonArea Manual(Vector3 position)
    {
        var corner = new Vector3(Mathf.Floor(position.x / Cell), Mathf.Floor(position.y / Cell),
            Mathf.Floor(position.z / Cell)) * Cell;
        var bounds = new Bounds(corner + new Vector3(Cell, Cell, Cell) * 0.5f, new Vector3(Cell, Cell, Cell));
        return new DungeonArea
        {
            Id = "manual_" + UnityPoints.PositionId(corner), Label = _text.ManualArea, IsManual = true, Bounds = bounds
        };
    }
}
