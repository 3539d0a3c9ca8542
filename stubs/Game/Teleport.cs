// Stand-in for the game's Teleport (not the real game): a dungeon entrance or exit; Interact moves
// the player to m_target, the point on the other side.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Teleport : MonoBehaviour
{
    public Vector3 m_target;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Player player)
    {
        if (!player) return false;
        player.transform.position = m_target;
        return true;
    }
}
