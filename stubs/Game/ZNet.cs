// Stand-in for the game's ZNet (not the real game): the session root that holds the loaded world's
// uid; instance is null while no world is loaded.
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_worldUID;

    public long GetWorldUID() => m_worldUID;
}
