// Stand-in for the game's ZDOID (not the real game): a network record's id, the creating peer and a running number.
using System;

public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0, 0);
    /// <summary>The id of this peer, which numbers the records it creates.</summary>
    public static long s_localUser = 1;
    private static uint s_lastId;

    public long UserID { get; }
    public uint ID { get; }

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }

    public static ZDOID Next() => new ZDOID(s_localUser, ++s_lastId);
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public override string ToString() => UserID + ":" + ID;
}
