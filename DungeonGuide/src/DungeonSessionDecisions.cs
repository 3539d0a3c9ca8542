
/*
 * Declares the shared value sets for guide commands, navigation goals, navigation failure states
 * and geometry scan phases; these are names only, and their meaning comes from the code that
 * switches on them.
 */
namespace DungeonGuide
{
    internal enum GuideCommand
    {
        ToggleWorld, ToggleReveal, ToggleOverlay, ToggleOverview, FloorUp, FloorDown, Follow,
        NavigateUp, NavigateDown, Explore, Entrance,
        Stop, MarkChest, NameChest, CollectChest, NextChest, MarkLocation, NextLocation,
        RenameLocation, RemoveLocation
    }

    internal enum NavigationGoal { None, Explore, Chest, Entrance, Floor, Waypoint }

    internal enum NavigationStatus { None, OffGraph, NoRoute, ExplorationExhausted, FloorLimit }

    internal enum GeometryScanPhase { Idle, Sampling, PairSelection, Linking, Complete }
}
