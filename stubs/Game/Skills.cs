// Stand-in for the game's Skills (not the real game): the skill kinds the plugin names.
public partial class Skills
{
    public enum SkillType { Jump }
}
