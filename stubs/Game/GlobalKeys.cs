// Stand-in for the game's GlobalKeys (not the real game): the world settings the plugin reads.
public enum GlobalKeys
{
    /// <summary>Tools made at a lower world level than the current one stop working as tools.</summary>
    WorldLevelLockedTools
}
