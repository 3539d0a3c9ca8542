// Stand-in for the game's Player (not the real game): the local player with inventory, held weapon, hover object, stamina and jump.
using System.Collections.Generic;
using UnityEngine;

public partial class Player : Character
{
    public static Player m_localPlayer;
    public float m_maxInteractDistance = 5f;
    public float m_jumpForce = 8f;
    public float m_jumpStaminaUsage = 10f;
    public float m_stamina = 100f;
    public float m_grappling;
    public GameObject m_hovering;
    public ItemDrop.ItemData m_rightItem;
    private bool m_debugFly;
    private readonly Inventory m_inventory = new Inventory("Inventory");
    private readonly Dictionary<Skills.SkillType, float> m_skills = new Dictionary<Skills.SkillType, float>();

    private void Awake() { if (!m_localPlayer) m_localPlayer = this; }
    private void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }

    public Inventory GetInventory() => m_inventory;
    public GameObject GetHoverObject() => m_hovering;
    public float GetStamina() => m_stamina;

    /// <summary>The equipped item, while it is still in the inventory.</summary>
    public ItemDrop.ItemData GetCurrentWeapon() =>
        m_rightItem != null && m_inventory.ContainsItem(m_rightItem) ? m_rightItem : null;

    /// <summary>Skill level 0..100 as a factor 0..1.</summary>
    public float GetSkillFactor(Skills.SkillType skill) => m_skills.TryGetValue(skill, out var level) ? Mathf.Clamp01(level / 100f) : 0f;
}
