using UnityEngine;

namespace DungeonGuide;

/// <summary>
/// One of the game's dungeon rooms as an oriented box around its transform. The id joins the
/// room's name and rounded position, so visits saved in a run find the same room again.
/// </summary>
internal sealed class DungeonRoom
{
    private readonly RoomVolume _volume;
    private readonly Vector3 _origin, _right, _up, _forward;
    public string Id { get; }
    /// <summary>The world-aligned box that holds the whole room.</summary>
    public Bounds Bounds { get; }

    public DungeonRoom(Room room)
    {
        Transform t = room.transform;
        Id = room.name + "_" + UnityPoints.PositionId(t.position);
        _origin = t.position; _right = t.right; _up = t.up; _forward = t.forward;
        Vector3 half = room.m_size * 0.5f;
        _volume = new RoomVolume(UnityPoints.P(_origin), UnityPoints.P(_right), UnityPoints.P(_up),
            UnityPoints.P(_forward), UnityPoints.P(half));
        Bounds = new Bounds(_origin, 2f * new Vector3(Reach(_right.x, _up.x, _forward.x, half),
            Reach(_right.y, _up.y, _forward.y, half), Reach(_right.z, _up.z, _forward.z, half)));
    }

    public bool Contains(Vector3 world) => _volume.Contains(UnityPoints.P(world));
    public Point Local(Vector3 world) => _volume.Local(UnityPoints.P(world));
    /// <summary>The world height of a room-local point.</summary>
    public float Height(Point local) => _origin.y + local.x * _right.y + local.y * _up.y + local.z * _forward.y;

    private static float Reach(float x, float y, float z, Vector3 half) =>
        Mathf.Abs(x) * half.x + Mathf.Abs(y) * half.y + Mathf.Abs(z) * half.z;
}
