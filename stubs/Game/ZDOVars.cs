// Stand-in for the game's ZDOVars (not the real game): the hashes of the record value names the plugin reads.
public static partial class ZDOVars
{
    public static readonly int s_state = StableHash("state");
    public static readonly int s_health = StableHash("health");

    /// <summary>A hash of the name that is the same in every run (string.GetHashCode is not).</summary>
    public static int StableHash(string name)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in name) hash = hash * 33 ^ c;
            return hash;
        }
    }
}
