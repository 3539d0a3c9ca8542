/*
 * Chooses the chest an action targets: an open chest in range beats an aimed interactive one in
 * range; otherwise none.
 */
namespace DungeonGuide
{
    public sealed class ChestTargetPolicy
    {
        public ChestTargetKind Select(bool openVisible, bool openInRange, bool aimedInteractive, bool aimedInRange)
        {
            if (openVisible && openInRange) return ChestTargetKind.Open;
            if (aimedInteractive && aimedInRange) return ChestTargetKind.Aimed;
            return ChestTargetKind.None;
        }
    }
}
