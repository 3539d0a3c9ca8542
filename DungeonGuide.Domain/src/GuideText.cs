/*
 * Supplies localized interface text from embedded resources. Each property looks up the resource
 * named after it, using the Czech culture when the language callback returns "Czech" and the
 * invariant culture otherwise. A key that yields no text throws.
 */
using System;
using System.Resources;
using System.Globalization;

namespace DungeonGuide
{
    internal sealed class GuideText
    {
        /// <summary>
        /// One ResourceManager is shared by every instance; its base name must match the embedded
        /// resource name.
        /// </summary>
        private static readonly ResourceManager s_resources = new ResourceManager("DungeonGuide.Domain.Content.Strings", typeof(GuideText).Assembly);
        /// <summary>
        /// Czech lookups go through the usual ResourceManager culture fallback, so keys missing
        /// from the Czech set come from the neutral resources.
        /// </summary>
        private static readonly CultureInfo s_czech = CultureInfo.GetCultureInfo("cs");
        private readonly Func<string>? _selectedLanguage;

        /// <summary>
        /// Without a callback, SelectedLanguage is null and every lookup uses the invariant
        /// culture.
        /// </summary>
        internal GuideText(Func<string>? selectedLanguage = null)
        {
            _selectedLanguage = selectedLanguage;
        }

        /// <summary>
        /// The callback runs on each access, so a language change takes effect on the next lookup
        /// without creating a new instance.
        /// </summary>
        internal string? SelectedLanguage => _selectedLanguage?.Invoke();
        /// <summary>
        /// The match ignores case, so "czech" also selects Czech; any other value, such as "cs",
        /// uses the invariant culture.
        /// </summary>
        internal bool IsCzech => string.Equals(SelectedLanguage, "Czech", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The culture is chosen again on every call. A null result throws
        /// MissingManifestResourceException naming the key, so a missing entry shows up where the
        /// text is first used, not at construction.
        /// </summary>
        private string Get(string key)
        {
            var culture = IsCzech ? s_czech : CultureInfo.InvariantCulture;
            return s_resources.GetString(key, culture) ?? throw new MissingManifestResourceException("Missing localized text: " + key);
        }

        /// <summary>
        /// nameof makes each property name its resource key, so renaming a property requires
        /// renaming the matching entry in every resource file. Values are not cached; each access
        /// is a new lookup.
        /// </summary>
        internal string ChestTargetRequired => Get(nameof(ChestTargetRequired));
        internal string ChestSaved => Get(nameof(ChestSaved));
        internal string ChestCollected => Get(nameof(ChestCollected));
        internal string NoKnownChest => Get(nameof(NoKnownChest));
        internal string NoAdjacentFloor => Get(nameof(NoAdjacentFloor));
        internal string SaveReadFailed => Get(nameof(SaveReadFailed));
        internal string SaveWriteFailed => Get(nameof(SaveWriteFailed));
        internal string ChestNotePrompt => Get(nameof(ChestNotePrompt));
        internal string ItemCountSeparator => Get(nameof(ItemCountSeparator));
        internal string ManualArea => Get(nameof(ManualArea));
        internal string OpenDoor => Get(nameof(OpenDoor));
        internal string BreakObstacle => Get(nameof(BreakObstacle));
        internal string RouteBlocked => Get(nameof(RouteBlocked));
        internal string WorldMap => Get(nameof(WorldMap));
        internal string FloorDown => Get(nameof(FloorDown));
        internal string FloorUp => Get(nameof(FloorUp));
        internal string FollowFloor => Get(nameof(FollowFloor));
        internal string Explored => Get(nameof(Explored));
        internal string NavigateUp => Get(nameof(NavigateUp));
        internal string NavigateDown => Get(nameof(NavigateDown));
        internal string Explore => Get(nameof(Explore));
        internal string Entrance => Get(nameof(Entrance));
        internal string Stop => Get(nameof(Stop));
        internal string Chests => Get(nameof(Chests));
        internal string ChestControls => Get(nameof(ChestControls));
        internal string DungeonMap => Get(nameof(DungeonMap));
        internal string PreparingMap => Get(nameof(PreparingMap));
        internal string FullDungeon => Get(nameof(FullDungeon));
        internal string Yes => Get(nameof(Yes));
        internal string No => Get(nameof(No));
        internal string MapPanelsUnavailable => Get(nameof(MapPanelsUnavailable));
        internal string EntranceRoom => Get(nameof(EntranceRoom));
        internal string UnknownEntrance => Get(nameof(UnknownEntrance));
        internal string ApproachPassage => Get(nameof(ApproachPassage));
        internal string ExplorationExhausted => Get(nameof(ExplorationExhausted));
        internal string NoVerifiedRoute => Get(nameof(NoVerifiedRoute));
        internal string PreparingRoute => Get(nameof(PreparingRoute));
        internal string NearDestination => Get(nameof(NearDestination));
        internal string GrappleInstruction => Get(nameof(GrappleInstruction));
        internal string GrappleRequired => Get(nameof(GrappleRequired));
        internal string SearchingGrapple => Get(nameof(SearchingGrapple));
        internal string LegendGrapple => Get(nameof(LegendGrapple));
        internal string JumpInstruction => Get(nameof(JumpInstruction));
        internal string DropInstruction => Get(nameof(DropInstruction));
        internal string Straight => Get(nameof(Straight));
        internal string TurnAround => Get(nameof(TurnAround));
        internal string Right => Get(nameof(Right));
        internal string Left => Get(nameof(Left));
        internal string UpIndicator => Get(nameof(UpIndicator));
        internal string DownIndicator => Get(nameof(DownIndicator));
        internal string Separator => Get(nameof(Separator));
        internal string OverlayControls => Get(nameof(OverlayControls));
        internal string FloorUnknown => Get(nameof(FloorUnknown));
        internal string EntranceFloor => Get(nameof(EntranceFloor));
        internal string FloorNegative => Get(nameof(FloorNegative));
        internal string FloorPositive => Get(nameof(FloorPositive));
        internal string FloorPrefix => Get(nameof(FloorPrefix));
        internal string BottomUp => Get(nameof(BottomUp));
        internal string CollectChest => Get(nameof(CollectChest));
        internal string ChestDestination => Get(nameof(ChestDestination));
        /// <summary>
        /// ChestRegistry appends the 1-based record number to this text to label new chests.
        /// </summary>
        internal string ChestPrefix => Get(nameof(ChestPrefix));
        internal string More => Get(nameof(More));
        internal string Less => Get(nameof(Less));
        internal string Overview => Get(nameof(Overview));
        internal string FloorDetail => Get(nameof(FloorDetail));
        internal string NoExploredFloors => Get(nameof(NoExploredFloors));
        internal string OverviewHint => Get(nameof(OverviewHint));
        internal string PreviewSuffix => Get(nameof(PreviewSuffix));
        /// <summary>
        /// The Legend entries resolve the same way; a missing one fails only when the legend text
        /// is first read.
        /// </summary>
        internal string Legend => Get(nameof(Legend));
        internal string LegendOverlayHint => Get(nameof(LegendOverlayHint));
        internal string LegendClose => Get(nameof(LegendClose));
        internal string LegendScrollHint => Get(nameof(LegendScrollHint));
        internal string LegendExplored => Get(nameof(LegendExplored));
        internal string LegendVisited => Get(nameof(LegendVisited));
        internal string LegendFog => Get(nameof(LegendFog));
        internal string LegendWalls => Get(nameof(LegendWalls));
        internal string LegendPlayer => Get(nameof(LegendPlayer));
        internal string LegendRoute => Get(nameof(LegendRoute));
        internal string LegendStairs => Get(nameof(LegendStairs));
        internal string LegendEntrance => Get(nameof(LegendEntrance));
        internal string LegendChest => Get(nameof(LegendChest));
        internal string LegendCollection => Get(nameof(LegendCollection));
        internal string LegendUnverified => Get(nameof(LegendUnverified));
        /// <summary>
        /// The waypoint texts follow the same lookup and fallback as every other property.
        /// </summary>
        internal string WaypointPrefix => Get(nameof(WaypointPrefix));
        internal string WaypointNamePrompt => Get(nameof(WaypointNamePrompt));
        internal string WaypointAdded => Get(nameof(WaypointAdded));
        internal string WaypointSelected => Get(nameof(WaypointSelected));
        internal string WaypointRemoved => Get(nameof(WaypointRemoved));
        internal string NoWaypoint => Get(nameof(NoWaypoint));
        internal string WaypointControls => Get(nameof(WaypointControls));
        internal string WaypointMapControls => Get(nameof(WaypointMapControls));
        internal string LegendWaypoint => Get(nameof(LegendWaypoint));
    }
}
