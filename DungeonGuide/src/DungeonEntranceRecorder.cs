using System;
using UnityEngine;

namespace DungeonGuide;

/// <summary>Remembers where the player last arrived through a dungeon entrance.</summary>
internal sealed class DungeonEntranceRecorder
{
    public event Action Observed;
    public Vector3? Arrival { get; private set; }

    public void Observe(Vector3 arrival)
    {
        Arrival = arrival;
        Observed?.Invoke();
    }
}
