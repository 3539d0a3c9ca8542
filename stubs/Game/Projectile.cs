// Stand-in for the game's Projectile (not the real game): a shot's flight values and what it leaves where it hits.
using UnityEngine;

public partial class Projectile : MonoBehaviour
{
    public float m_gravity;
    public float m_ttl = 4f;
    public float m_rayRadius;
    public float m_drag;
    public GameObject m_spawnOnHit;
}
