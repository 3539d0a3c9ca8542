/*
 * Turns key presses into GuideCommand calls once per Tick, and ignores all keys while there is no
 * local player or while text input or chat has focus. Each priority chain fires at most one
 * command per frame.
 */
using System;
using UnityEngine;
namespace DungeonGuide
{
	sealed class InputRouter
	{
		readonly GuideSettings _settings; readonly Action<GuideCommand> _command;
		public InputRouter(GuideSettings settings, Action<GuideCommand> command) { _settings = settings; _command = command; }
		public void Tick(bool mapVisible)
		{
			if (!Player.m_localPlayer || TextInput.IsVisible() || Chat.instance && Chat.instance.HasFocus()) return;
			if (_settings.World.Value.IsDown()) { _command(GuideCommand.ToggleWorld); }
			if (_settings.Overlay.Value.IsDown()) _command(GuideCommand.ToggleOverlay);
			// A location shortcut takes the frame: when one fires, chest and navigation keys are
			// not read.
			if (!DispatchLocationShortcuts()) { DispatchChestShortcuts(); DispatchNavigationShortcuts(); }
			if (mapVisible) DispatchFloorShortcuts();
		}
		bool DispatchLocationShortcuts()
		{
			// Keys are checked in the order remove, rename, mark, next; the first one pressed
			// wins, and true reports that one fired.
			if (_settings.RemoveLocation.Value.IsDown()) _command(GuideCommand.RemoveLocation); else if (_settings.RenameLocation.Value.IsDown()) _command(GuideCommand.RenameLocation); else if (_settings.MarkLocation.Value.IsDown()) _command(GuideCommand.MarkLocation); else if (_settings.NextLocation.Value.IsDown()) _command(GuideCommand.NextLocation); else return false; return true;
		}
		void DispatchChestShortcuts()
		{
			if (_settings.Name.Value.IsDown()) _command(GuideCommand.NameChest); else if (_settings.Collected.Value.IsDown()) _command(GuideCommand.CollectChest); else if (_settings.Mark.Value.IsDown()) _command(GuideCommand.MarkChest);
		}
		void DispatchNavigationShortcuts()
		{
			if (_settings.NextChest.Value.IsDown()) _command(GuideCommand.NextChest);
			// Stop wins over Explore when both are pressed in the same frame.
			if (_settings.Stop.Value.IsDown()) _command(GuideCommand.Stop); else if (_settings.Explore.Value.IsDown()) _command(GuideCommand.Explore);
			if (_settings.Return.Value.IsDown()) _command(GuideCommand.Entrance);
		}
		void DispatchFloorShortcuts()
		{
			// Floor keys are fixed rather than configurable, and End only toggles the overview
			// while the minimap is open.
			if (Minimap.IsOpen() && Input.GetKeyDown(KeyCode.End)) _command(GuideCommand.ToggleOverview);
			if (Input.GetKeyDown(KeyCode.PageUp)) _command(GuideCommand.FloorUp); if (Input.GetKeyDown(KeyCode.PageDown)) _command(GuideCommand.FloorDown);
			if (Input.GetKeyDown(KeyCode.Home)) _command(GuideCommand.Follow);
		}
	}
}
