// Stand-in for the game's Destructible (not the real game): a breakable object with health, a minimum tool tier and damage resistances.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Destructible : MonoBehaviour
{
    public float m_health = 10f;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;

    /// <summary>Breaks the object: its health goes to zero and it is removed from the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hit = null)
    {
        var view = GetComponent<ZNetView>();
        if (view && view.IsValid()) view.GetZDO().Set(ZDOVars.s_health, 0f);
        UnityEngine.Object.Destroy(gameObject);
    }
}
