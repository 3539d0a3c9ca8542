// Stand-in for the game's Character (not the real game): a living body with health, ground contact and an eye point.
using UnityEngine;

public partial class Character : MonoBehaviour
{
    /// <summary>Interiors (dungeons) sit above this height, far above the world's terrain.</summary>
    public static float m_interiorHeight = 3000f;
    public float m_health = 100f;
    public float m_eyeHeight = 1.6f;
    public bool m_teleporting;

    public static bool InInterior(Vector3 position) => position.y > m_interiorHeight;
    public bool IsDead() => m_health <= 0f;
    public bool IsTeleporting() => m_teleporting;
    public Vector3 GetEyePoint() => transform.position + Vector3.up * m_eyeHeight;

    /// <summary>On the ground while solid geometry lies within 0.2 below the feet.</summary>
    public bool IsOnGround() =>
        Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, 0.3f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
}
