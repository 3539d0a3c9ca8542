// Stand-in for the game's Room (not the real game): one room of a dungeon, a box of m_size
// centred on its transform and turned with it.
using UnityEngine;

public partial class Room : MonoBehaviour
{
    public Vector3 m_size;
}
