// Stand-in for the game's ZDO (not the real game): an object's network record, values keyed by name hashes.
using System.Collections.Generic;

public partial class ZDO
{
    public ZDOID m_uid;
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public ZDO(ZDOID uid) { m_uid = uid; }

    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var value) ? value : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var value) ? value : defaultValue;
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, float value) => m_floats[hash] = value;
}
