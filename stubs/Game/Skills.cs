// Stand-in for the game's Skills (not the real game): the skill kinds the plugin names.
public partial class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, Unarmed, Pickaxes, WoodCutting, Jump, Sneak, Run, Swim }
}
