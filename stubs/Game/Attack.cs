// Stand-in for the game's Attack (not the real game): how an item attacks (animation, type, stamina, reach, projectile).
using UnityEngine;

public partial class Attack
{
    public enum AttackType { Horizontal, Projectile, None, TriggerProjectile }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "";
    public float m_damageMultiplier = 1f;
    public bool m_cantUseInDungeon;
    public float m_attackStamina = 20f;
    public float m_attackHeight = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackOffset;
    public string m_attackOriginJoint = "";
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public bool m_bowDraw;
    public bool m_randomVelocity;
}
