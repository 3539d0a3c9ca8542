// Stand-in for the game's HitData (not the real game): one hit's damage by type, tool tier and the target's resistances.
using System;

public partial class HitData
{
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    public DamageTypes m_damage;
    public short m_toolTier;
    public byte m_itemWorldLevel;

    /// <summary>
    /// The tool's tier must reach the target's. With the world-level tool lock on, an item made at a
    /// lower world level than the current one passes no tier gate.
    /// </summary>
    public bool CheckToolTier(int minToolTier, bool alwaysAllowTierZero = false)
    {
        if (alwaysAllowTierZero && minToolTier == 0) return true;
        if (ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.WorldLevelLockedTools) &&
            m_itemWorldLevel < Game.m_worldLevel) return false;
        return m_toolTier >= minToolTier;
    }

    /// <summary>Applies the target's modifier to each typed damage; reports the modifier of the largest one.</summary>
    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        var significant = DamageModifier.Normal;
        float largest = 0f;
        ref DamageTypes d = ref m_damage;
        Apply(ref d.m_blunt, modifiers.m_blunt); Apply(ref d.m_slash, modifiers.m_slash); Apply(ref d.m_pierce, modifiers.m_pierce);
        Apply(ref d.m_chop, modifiers.m_chop); Apply(ref d.m_pickaxe, modifiers.m_pickaxe); Apply(ref d.m_fire, modifiers.m_fire);
        Apply(ref d.m_frost, modifiers.m_frost); Apply(ref d.m_lightning, modifiers.m_lightning); Apply(ref d.m_poison, modifiers.m_poison);
        Apply(ref d.m_spirit, modifiers.m_spirit);
        significantModifier = significant;

        void Apply(ref float damage, DamageModifier modifier)
        {
            if (damage > largest) { largest = damage; significant = modifier; }
            damage *= DamageModifiers.Multiplier(modifier);
        }
    }

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public DamageTypes Clone() => this;

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_chop += other.m_chop * multiplier; m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier; m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
            m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier;
            m_poison *= multiplier; m_spirit *= multiplier;
        }

        public float GetTotalDamage() =>
            m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    [Serializable]
    public partial struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public static float Multiplier(DamageModifier modifier) => modifier switch
        {
            DamageModifier.Resistant => 0.5f, DamageModifier.VeryResistant => 0.25f, DamageModifier.SlightlyResistant => 0.75f,
            DamageModifier.Weak => 1.5f, DamageModifier.VeryWeak => 2f, DamageModifier.SlightlyWeak => 1.25f,
            DamageModifier.Immune => 0f, DamageModifier.Ignore => 0f, _ => 1f
        };
    }
}
