// Stand-in for the game's Game (not the real game): the running game; here its world level.
using UnityEngine;

public partial class Game : MonoBehaviour
{
    /// <summary>The world's difficulty level; items made at a lower level may be locked as tools.</summary>
    public static int m_worldLevel;
}
