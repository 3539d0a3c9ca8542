// Stand-in for the game's Door (not the real game): a door whose state (0 closed, 1 or -1 open) lives in its ZDO; an open door's leaf is out of the way.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Door : MonoBehaviour
{
    /// <summary>The key needed to open it; none when null.</summary>
    public ItemDrop m_keyItem;

    private ZNetView View => GetComponent<ZNetView>();

    /// <summary>Stores the state; the leaf swings after it (Door.Leaf.cs).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetState(int state)
    {
        var view = View;
        if (view && view.IsValid()) view.GetZDO().Set(ZDOVars.s_state, state);
    }

    /// <summary>Whether the player carries the key (the stand-in shows no message).</summary>
    private bool HaveKey(Player player, bool message = true) =>
        !m_keyItem || player.GetInventory().HaveItem(m_keyItem.m_itemData.m_shared.m_name);
}
