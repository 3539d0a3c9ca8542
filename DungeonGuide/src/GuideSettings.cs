/*
 * Binds the plugin's options to a BepInEx config file: scan limits, exploration radius, display
 * mode and keyboard shortcuts. Each entry is created with its default when the file lacks it and
 * is read from the file otherwise. Other code reads the public entries directly. SaveView writes
 * the view state's reveal flag back and saves the file.
 */
using BepInEx.Configuration;
using UnityEngine;
namespace DungeonGuide
{
	sealed class GuideSettings
	{
		/// <summary>
		/// The file is kept so that Key can bind more entries and SaveView can write changes back.
		/// </summary>
		readonly ConfigFile _file;
		/// <summary>
		/// Values come back as stored in the file. Apart from ExploreRadius, nothing here keeps
		/// them inside their described ranges, so code that reads them has to bound them itself.
		/// </summary>
		public readonly ConfigEntry<float> Spacing, ExploreRadius; public readonly ConfigEntry<int> Columns, Budget; public readonly ConfigEntry<float> MillisecondsPerFrame;
		public readonly ConfigEntry<bool> RevealAll; public readonly ConfigEntry<KeyboardShortcut> Overlay, Mark, Name, Collected, NextChest, Explore, Return, Stop, World;
		public readonly ConfigEntry<KeyboardShortcut> MarkLocation, NextLocation, RenameLocation, RemoveLocation;
		public GuideSettings(ConfigFile file)
		{
			_file = file;
			// Only ExploreRadius has its range enforced by the config entry. The other ranges
			// named here are only text.
			ExploreRadius = file.Bind("Exploration", "Radius", 10f, new ConfigDescription("Circular horizontal discovery radius in metres, clamped to 1-10. Walls and physical floors still limit discovery.", new AcceptableValueRange<float>(1f, 10f))); Spacing = file.Bind("Scan", "GridSpacing", 1.25f, "Sampling grid, metres."); Columns = file.Bind("Scan", "MaxColumns", 40000, "Maximum columns; reaching the cap is logged as incomplete."); Budget = file.Bind("Scan", "MaxWorkStepsPerFrame", 4096, "Safety ceiling for scan operations per frame, clamped to 1-8192. MillisecondsPerFrame limits elapsed work time."); MillisecondsPerFrame = file.Bind("Scan", "MillisecondsPerFrame", 1f, "Soft main-thread budget, clamped to 0.25-4 ms. Individual Unity queries cannot be interrupted.");
			// The section and key name are how BepInEx finds a saved value, so renaming either one
			// loses the stored choice and brings back the default. This holds for every entry in
			// the file.
			RevealAll = file.Bind("Display", "RevealAll", false, "False: explored floor only. True: all scanned floor. Applies to all map views.");
			// Several actions share F7 or F8 and differ only by modifiers. InputRouter checks the
			// most specific binding first, so one press fires one action.
			Overlay = Key("ToggleMap", KeyCode.F6, "Optional overlay; always hidden on game startup."); Mark = Key("MarkChest", KeyCode.F7, "Mark the actual open or aimed chest."); Name = Key("NameChest", KeyCode.F7, "Name actual chest.", KeyCode.LeftShift); Collected = Key("Collected", KeyCode.F7, "Confirm collection at actual chest; no F8 selection required.", KeyCode.LeftControl); MarkLocation = Key("MarkLocation", KeyCode.F7, "Save current location.", KeyCode.LeftAlt); NextLocation = Key("NextLocation", KeyCode.F8, "Cycle personal locations.", KeyCode.LeftAlt); RenameLocation = Key("RenameLocation", KeyCode.F7, "Rename selected location.", KeyCode.LeftAlt, KeyCode.LeftShift); RemoveLocation = Key("RemoveLocation", KeyCode.F7, "Delete selected location.", KeyCode.LeftAlt, KeyCode.LeftControl); NextChest = Key("NextChest", KeyCode.F8, "Cycle known chest destinations."); Explore = Key("Explore", KeyCode.F9, "Explore unvisited reachable floor."); Return = Key("Return", KeyCode.F10, "Guide to known entrance, otherwise scan start explicitly labelled."); Stop = Key("Stop", KeyCode.F9, "Stop navigation.", KeyCode.LeftShift); World = Key("WorldMap", KeyCode.M, "Toggle Dungeon / World without closing map.", KeyCode.LeftAlt);
		}
		/// <summary>
		/// Every shortcut lands in the Keys section. The first KeyCode is the main key and the
		/// modifiers must be held with it. For example, RenameLocation is F7 with LeftAlt and
		/// LeftShift, while plain F7 is MarkChest.
		/// </summary>
		ConfigEntry<KeyboardShortcut> Key(string key, KeyCode code, string help, params KeyCode[] modifiers) { return _file.Bind("Keys", key, new KeyboardShortcut(code, modifiers), help); }
		/// <summary>
		/// Only RevealAll is copied from the view state before the file is written.
		/// </summary>
		public void SaveView(MapViewState state) { RevealAll.Value = state.RevealAll; _file.Save(); }
	}
}
