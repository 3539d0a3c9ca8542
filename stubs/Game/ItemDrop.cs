// Stand-in for the game's ItemDrop (not the real game): an item lying in the world, and the item data with its shared definition.
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public partial class ItemData
    {
        public enum ItemType
        {
            Consumable, OneHandedWeapon, Bow, Ammo, TwoHandedWeapon, Torch, Misc, Tool, TwoHandedWeaponLeft, AmmoNonEquipable
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public float m_durability = 100f;

        public bool IsWeapon() =>
            m_shared.m_itemType == ItemType.OneHandedWeapon || m_shared.m_itemType == ItemType.Bow ||
            m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft ||
            m_shared.m_itemType == ItemType.Torch;

        /// <summary>The base damage plus the per-level damage for each quality level above the first.</summary>
        public HitData.DamageTypes GetDamage()
        {
            var damage = m_shared.m_damages.Clone();
            damage.Add(m_shared.m_damagesPerLevel, m_quality - 1);
            return damage;
        }

        public partial class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public int m_toolTier;
            public bool m_useDurability;
            public string m_ammoType = "";
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
        }
    }
}
