namespace DungeonGuide
{
    /// <summary>
    /// How an edge of the navigation graph is crossed. Stored as one byte in the geometry cache.
    /// Names that the scan, the cache and the map use for the same meaning share its value.
    /// </summary>
    public enum PassageKind : byte
    {
        /// <summary>A level walk between neighbouring floor samples.</summary>
        Walk = 0,
        Ground = Walk,
        FloorTraversal = Walk,
        /// <summary>A walk that changes height by more than 0.25 m.</summary>
        FloorChange = 1,
        Stairs = FloorChange,
        /// <summary>A jump candidate, routable once a proof verifies it.</summary>
        Jump = 2,
        JumpUp = Jump,
        NonAuthoritativeJump = Jump,
        Wall = Jump,
        /// <summary>A drop candidate, routable once a proof verifies it.</summary>
        Drop = 3,
        JumpDown = Drop,
        RestorePortal = Drop,
        OneWayDrop = Drop,
        Door = 4,
        Breakable = 5,
        Grapple = 6,
    }

    /// <summary>Which chest ChestTargetPolicy picks: none, the open panel's, or the aimed one.</summary>
    public enum ChestTargetKind
    {
        None,
        Open,
        OpenPanel = Open,
        Aimed,
        Hover = Aimed,
    }
}
