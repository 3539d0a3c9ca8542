// Stand-in for the game's ZNetView (not the real game): ties an object to its network record (ZDO).
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new ZDO(ZDOID.Next());

    public ZDO GetZDO() => m_zdo;
    /// <summary>Valid while the object lives and has its record.</summary>
    public bool IsValid() => this && m_zdo != null;
}
