// Stand-in for the game's ZNet (not the real game): the session root that holds the loaded world's
// uid; instance is the one last woken, and is gone (false) once it is destroyed.
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_worldUID;

    private void Awake() => instance = this;

    public long GetWorldUID() => m_worldUID;
}
