using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using UnityEngine.SceneManagement;
using UiMinimap = global::Minimap;
using UiButton = UnityEngine.UI.Button;
namespace DungeonGuide
{
	/// <summary>
	/// Plans a walking route that may include one rope-hook crossing from _launch to _landing, with
	/// Anchor as the aim point for that crossing. The Find and Recheck methods are stepped as
	/// coroutines and yield whenever the shared frame budget runs out.
	/// </summary>
	sealed class GrappleRouteProbe
	{
		readonly GeometryPhysics _physics;
		readonly GrappleLandingProbe _probe;
		public Vector3 Anchor { get; private set; }
		int _launch = -1, _landing = -1;
		public List<int> Route { get; private set; } = new List<int>();
		public GrappleRouteProbe(GeometryPhysics physics) { _physics = physics; _probe = new GrappleLandingProbe(physics); }
		/// <summary>
		/// The launch-to-landing pair counts as a crossing only while a route exists. Clearing
		/// Route therefore also removes the passage.
		/// </summary>
		public bool IsPassage(int from, int to) { return Route.Count > 0 && from == _launch && to == _landing; }
		/// <summary>
		/// Every consecutive pair except the crossing needs a graph edge that the policy allows. An
		/// empty route or a one-node route passes.
		/// </summary>
		public bool OrdinarySegmentsValid(NavGraph graph, RoutePolicy policy)
		{
			for (int i = 1; i < Route.Count; i++)
			{
				int a = Route[i - 1], b = Route[i];
				if (!IsPassage(a, b) && !graph.Nodes[a].Edges.Exists(edge => edge.To == b && policy.Allows(edge)))
				{
					return false;
				}
			}
			return true;
		}
		public bool Rebase(NavGraph graph, int start, RoutePolicy policy)
		{
			// An empty route cannot be rebased. A route that already starts at the player is kept
			// as it is.
			if (Route.Count == 0) return false; if (Route[0] == start) return true;
			List<int> approach = new RoutePlanner().Find(graph, start, node => node == _launch, policy);
			if (approach.Count == 0) return false;
			// The approach ends on the launch node, so appending from the landing keeps launch
			// followed by landing as the crossing. Everything before the landing in the old route
			// is dropped.
			int first = Route.IndexOf(_landing); approach.AddRange(Route.GetRange(first, Route.Count - first)); Route = approach; return true;
		}
		/// <summary>
		/// Meant for use after Find has set a passage. It re-probes the same launch and landing,
		/// and if no anchor is found it clears the whole route.
		/// </summary>
		public IEnumerable<object> Recheck(ScanResult scan, GrappleEquipment hook)
		{
			Vector3? anchor = null;
			foreach (object step in _probe.Check(UnityPoints.V(scan.Graph.Nodes[_launch].Position), UnityPoints.V(scan.Graph.Nodes[_landing].Position), hook, result => anchor = result)) yield return step;
			if (anchor.HasValue) Anchor = anchor.Value; else Route = new List<int>();
		}
		public IEnumerable<object> Find(ScanResult scan, int start, Predicate<int> target, RoutePolicy policy, GrappleEquipment hook)
		{
			GrappleRouteTopology topology = new GrappleRouteTopology();
			foreach (object step in topology.Build(scan.Graph, start, target, policy, _physics.Work)) yield return step;
			if (!topology.HasLandings) yield break;
			GrappleCandidateIndex candidates = new GrappleCandidateIndex();
			// This is the farthest a grapple can reach from a node's position: the hook range plus
			// the shot-origin offset. For example, a range of 30 with an offset of length 1.6
			// gives 31.6.
			float maximumOrigin = hook.Range + hook.ShotOrigin(Vector3.zero, Vector3.forward).magnitude;
			foreach (object step in candidates.Build(scan.Graph, topology, scan.Spacing, maximumOrigin, policy, _physics.Work)) yield return step;
			foreach (object step in FindCrossing(scan, topology, candidates, hook)) yield return step;
		}
		IEnumerable<object> FindCrossing(ScanResult scan, GrappleRouteTopology topology, GrappleCandidateIndex candidates, GrappleEquipment hook)
		{
			// The first source that yields a route wins, so the order of Sources decides which
			// crossing is chosen.
			foreach (int launch in candidates.Sources)
			{
				foreach (object step in SearchLandings(scan, topology, candidates, launch, hook)) yield return step;
				if (Route.Count > 0) break;
			}
		}
		IEnumerable<object> SearchLandings(ScanResult scan, GrappleRouteTopology topology, GrappleCandidateIndex candidates, int source, GrappleEquipment hook)
		{
			Vector3 origin = UnityPoints.V(scan.Graph.Nodes[source].Position);
			foreach (var column in GrappleLandingColumns.Nearby(origin, hook.Range, scan.Spacing))
			{
				foreach (object step in SearchColumn(scan, topology, candidates, source, column, hook)) yield return step;
				if (Route.Count > 0) break;
			}
		}
		IEnumerable<object> SearchColumn(ScanResult scan, GrappleRouteTopology topology, GrappleCandidateIndex candidates, int source, ValueTuple<int, int> column, GrappleEquipment hook)
		{
			// Waits for budget before touching the column. Yielding null gives up the frame, and
			// BeginFrame then starts a fresh allowance.
			while (!_physics.Work.TryStartWork()) { yield return null; _physics.Work.BeginFrame(); }
			if (!candidates.Columns.TryGetValue(column, out List<int> columnNodes)) yield break;
			foreach (int destination in columnNodes)
			{
				if (!topology.IsLanding(destination)) continue;
				foreach (object step in CheckLanding(scan, topology, source, destination, hook)) yield return step;
				if (Route.Count > 0) break;
			}
		}
		IEnumerable<object> CheckLanding(ScanResult scan, GrappleRouteTopology topology, int source, int destination, GrappleEquipment hook)
		{
			Vector3? anchor = null;
			foreach (object step in _probe.Check(UnityPoints.V(scan.Graph.Nodes[source].Position), UnityPoints.V(scan.Graph.Nodes[destination].Position), hook, result => anchor = result)) yield return step;
			// State changes only when the probe finds an anchor, so a failed landing leaves the
			// previous route untouched.
			if (anchor.HasValue) { _launch = source; _landing = destination; Anchor = anchor.Value; Route = topology.Join(source, destination); }
		}
	}
	sealed class GuideSettings
	{
		readonly ConfigFile _file;
		public readonly ConfigEntry<float> Spacing, ExploreRadius; public readonly ConfigEntry<int> Columns, Budget; public readonly ConfigEntry<float> MillisecondsPerFrame;
		public readonly ConfigEntry<bool> RevealAll; public readonly ConfigEntry<KeyboardShortcut> Overlay, Mark, Name, Collected, NextChest, Explore, Return, Stop, World;
		public readonly ConfigEntry<KeyboardShortcut> MarkLocation, NextLocation, RenameLocation, RemoveLocation;
		public GuideSettings(ConfigFile file)
		{
			_file = file;
			// Only ExploreRadius has its range enforced by the config entry. The other ranges
			// named here are only text.
			ExploreRadius = file.Bind("Exploration", "Radius", 10f, new ConfigDescription("Circular horizontal discovery radius in metres, clamped to 1-10. Walls and physical floors still limit discovery.", new AcceptableValueRange<float>(1f, 10f))); Spacing = file.Bind("Scan", "GridSpacing", 1.25f, "Sampling grid, metres."); Columns = file.Bind("Scan", "MaxColumns", 40000, "Maximum columns; reaching the cap is logged as incomplete."); Budget = file.Bind("Scan", "MaxWorkStepsPerFrame", 4096, "Safety ceiling for scan operations per frame, clamped to 1-8192. MillisecondsPerFrame limits elapsed work time."); MillisecondsPerFrame = file.Bind("Scan", "MillisecondsPerFrame", 1f, "Soft main-thread budget, clamped to 0.25-4 ms. Individual Unity queries cannot be interrupted.");
			RevealAll = file.Bind("Display", "RevealAll", false, "False: explored floor only. True: all scanned floor. Applies to all map views.");
			// Several actions share F7 or F8 and differ only by modifiers. InputRouter checks the
			// most specific binding first, so one press fires one action.
			Overlay = Key("ToggleMap", KeyCode.F6, "Optional overlay; always hidden on game startup."); Mark = Key("MarkChest", KeyCode.F7, "Mark the actual open or aimed chest."); Name = Key("NameChest", KeyCode.F7, "Name actual chest.", KeyCode.LeftShift); Collected = Key("Collected", KeyCode.F7, "Confirm collection at actual chest; no F8 selection required.", KeyCode.LeftControl); MarkLocation = Key("MarkLocation", KeyCode.F7, "Save current location.", KeyCode.LeftAlt); NextLocation = Key("NextLocation", KeyCode.F8, "Cycle personal locations.", KeyCode.LeftAlt); RenameLocation = Key("RenameLocation", KeyCode.F7, "Rename selected location.", KeyCode.LeftAlt, KeyCode.LeftShift); RemoveLocation = Key("RemoveLocation", KeyCode.F7, "Delete selected location.", KeyCode.LeftAlt, KeyCode.LeftControl); NextChest = Key("NextChest", KeyCode.F8, "Cycle known chest destinations."); Explore = Key("Explore", KeyCode.F9, "Explore unvisited reachable floor."); Return = Key("Return", KeyCode.F10, "Guide to known entrance, otherwise scan start explicitly labelled."); Stop = Key("Stop", KeyCode.F9, "Stop navigation.", KeyCode.LeftShift); World = Key("WorldMap", KeyCode.M, "Toggle Dungeon / World without closing map.", KeyCode.LeftAlt);
		}
		ConfigEntry<KeyboardShortcut> Key(string key, KeyCode code, string help, params KeyCode[] modifiers) { return _file.Bind("Keys", key, new KeyboardShortcut(code, modifiers), help); }
		/// <summary>
		/// Only RevealAll is copied from the view state before the file is written.
		/// </summary>
		public void SaveView(MapViewState state) { RevealAll.Value = state.RevealAll; _file.Save(); }
	}
	sealed class InputRouter
	{
		readonly GuideSettings _settings; readonly Action<GuideCommand> _command;
		public InputRouter(GuideSettings settings, Action<GuideCommand> command) { _settings = settings; _command = command; }
		public void Tick(bool mapVisible)
		{
			// Hotkeys are ignored while text is being entered, so typing a name or a chat line
			// does not trigger commands.
			if (!global::Player.m_localPlayer || TextInput.IsVisible() || Chat.instance && Chat.instance.HasFocus()) return;
			if (_settings.World.Value.IsDown()) { _command(GuideCommand.ToggleWorld); }
			if (_settings.Overlay.Value.IsDown()) _command(GuideCommand.ToggleOverlay);
			// When a location shortcut fires, chest and navigation shortcuts are skipped. This
			// stops Alt+F7 from also marking a chest, and Alt+F8 from also cycling chests.
			if (!DispatchLocationShortcuts()) { DispatchChestShortcuts(); DispatchNavigationShortcuts(); }
			if (mapVisible) DispatchFloorShortcuts();
		}
		bool DispatchLocationShortcuts()
		{
			// Alt+Ctrl and Alt+Shift combinations are tested before plain Alt, because a bare Alt
			// check would also be satisfied by them.
			if (_settings.RemoveLocation.Value.IsDown()) _command(GuideCommand.RemoveLocation); else if (_settings.RenameLocation.Value.IsDown()) _command(GuideCommand.RenameLocation); else if (_settings.MarkLocation.Value.IsDown()) _command(GuideCommand.MarkLocation); else if (_settings.NextLocation.Value.IsDown()) _command(GuideCommand.NextLocation); else return false; return true;
		}
		void DispatchChestShortcuts()
		{
			if (_settings.Name.Value.IsDown()) _command(GuideCommand.NameChest); else if (_settings.Collected.Value.IsDown()) _command(GuideCommand.CollectChest); else if (_settings.Mark.Value.IsDown()) _command(GuideCommand.MarkChest);
		}
		void DispatchNavigationShortcuts()
		{
			if (_settings.NextChest.Value.IsDown()) _command(GuideCommand.NextChest);
			// Stop takes precedence over Explore, since both are on F9.
			if (_settings.Stop.Value.IsDown()) _command(GuideCommand.Stop); else if (_settings.Explore.Value.IsDown()) _command(GuideCommand.Explore);
			if (_settings.Return.Value.IsDown()) _command(GuideCommand.Entrance);
		}
		void DispatchFloorShortcuts()
		{
			if (global::Minimap.IsOpen() && Input.GetKeyDown(KeyCode.End)) _command(GuideCommand.ToggleOverview);
			if (Input.GetKeyDown(KeyCode.PageUp)) _command(GuideCommand.FloorUp); if (Input.GetKeyDown(KeyCode.PageDown)) _command(GuideCommand.FloorDown);
			if (Input.GetKeyDown(KeyCode.Home)) _command(GuideCommand.Follow);
		}
	}
	sealed class JumpEvaluator
	{
		readonly GeometryPhysics _physics;
		public JumpEvaluator(GeometryPhysics physics) { _physics = physics; }
		/// <summary>
		/// Every path calls complete exactly once, either false or the result of the landing and
		/// arc test. The cheap range test runs before any physics query.
		/// </summary>
		public IEnumerable<object> Candidate(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			if (!WithinRange(start, end)) complete(false);
			else foreach (object step in CheckLandingAndArc(start, end, work, complete)) yield return step;
		}
		/// <summary>
		/// Observed traversals skip the range limit and instead require support under both
		/// endpoints.
		/// </summary>
		public IEnumerable<object> Observed(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			bool supported = false;
			foreach (object step in CheckObservedSupport(start, end, work, valid => supported = valid)) yield return step;
			if (!supported) complete(false);
			else foreach (object step in CheckLandingAndArc(start, end, work, complete)) yield return step;
		}
		IEnumerable<object> CheckObservedSupport(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			foreach (Vector3 point in new[] { start, end })
			{
				while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
				if (!_physics.Supported(point)) { complete(false); yield break; }
			}
			complete(true);
		}
		static bool WithinRange(Vector3 start, Vector3 end)
		{
			float horizontal = new Vector2(start.x - end.x, start.z - end.z).magnitude, vertical = end.y - start.y;
			return JumpCandidateGeometry.WithinRange(horizontal, vertical);
		}
		IEnumerable<object> CheckLandingAndArc(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
			if (!_physics.Standing(end)) { complete(false); yield break; }
			foreach (object step in TraceArc(start, end, work, complete)) yield return step;
		}
		IEnumerable<object> TraceArc(Vector3 start, Vector3 end, FrameWorkBudget work, Action<bool> complete)
		{
			// The trace starts 0.8 above the start point and checks 12 segments with radius 0.23.
			// The last point is the end point lifted by ArcLift(1).
			Vector3 previous = start + Vector3.up * .8f;
			for (int i = 1; i <= 12; i++)
			{
				while (!work.TryStartWork()) { yield return null; work.BeginFrame(); }
				Vector3 next = ArcPoint(start, end, i / 12f);
				if (!_physics.Clear(previous, next, .23f)) { complete(false); yield break; }
				previous = next;
			}
			complete(true);
		}
		static Vector3 ArcPoint(Vector3 start, Vector3 end, float progress) { return Vector3.Lerp(start, end, progress) + Vector3.up * JumpCandidateGeometry.ArcLift(progress); }
	}
	sealed class MapHooks : IDisposable
	{
		const string ShowPointOnMapMethod = "ShowPointOnMap";
		const string SetMapModeMethod = "SetMapMode";
		static Func<bool> s_dungeonLayer;
		static Action s_showWorld;
		static Func<bool> s_modifiedMapKey;
		readonly Harmony _harmony = new Harmony("zip.dungeonguide.maps");
		/// <summary>
		/// Harmony prefixes must be static, so the callbacks are kept in static fields. Dispose
		/// clears them after unpatching.
		/// </summary>
		public MapHooks(Func<bool> active, Action reveal, Func<bool> mapKey) { s_dungeonLayer = active; s_showWorld = reveal; s_modifiedMapKey = mapKey; InstallPointerGuards(); InstallWorldReveal(); InstallModeGuard(); }
		/// <summary>
		/// A bool prefix that returns false skips the native handler. Pointer handling is therefore
		/// suppressed while the dungeon layer is active.
		/// </summary>
		static bool AllowPointer() { return s_dungeonLayer == null || !s_dungeonLayer(); }
		/// <summary>
		/// This is a void prefix, so the native ShowPointOnMap always runs after the world view is
		/// restored.
		/// </summary>
		static void RevealWorld() { if (s_showWorld != null) s_showWorld(); }
		/// <summary>
		/// Blocks native map mode changes while the modified map key is held, so the Alt+M toggle
		/// does not also change the mode.
		/// </summary>
		static bool AllowModeChange() { return s_modifiedMapKey == null || !s_modifiedMapKey(); }
		public void Dispose() { _harmony.UnpatchSelf(); s_dungeonLayer = null; s_showWorld = null; s_modifiedMapKey = null; }
		void InstallPointerGuards()
		{
			// Patches every overload whose name the policy selects.
			foreach (MethodInfo method in typeof(UiMinimap).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => NativeMapInteractionPolicy.RequiresPointerGuard(m.Name)))
				_harmony.Patch(method, prefix: new HarmonyMethod(typeof(MapHooks), nameof(AllowPointer)), finalizer: null);
		}
		void InstallWorldReveal()
		{
			foreach (MethodInfo method in typeof(UiMinimap).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == ShowPointOnMapMethod)) _harmony.Patch(method, prefix: new HarmonyMethod(typeof(MapHooks), nameof(RevealWorld)));
		}
		void InstallModeGuard()
		{
			foreach (MethodInfo method in typeof(UiMinimap).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == SetMapModeMethod)) _harmony.Patch(method, prefix: new HarmonyMethod(typeof(MapHooks), nameof(AllowModeChange)));
		}
	}
	sealed class NativeMapBindings
	{
		const string MapImageSmallField = "m_mapImageSmall";
		const string MapImageLargeField = "m_mapImageLarge";
		const string LargeRootField = "m_largeRoot";
		const string PinRootLargeField = "m_pinRootLarge";
		const string PinNameRootLargeField = "m_pinNameRootLarge";
		const string LargeMarkerField = "m_largeMarker";
		const string LargeShipMarkerField = "m_largeShipMarker";
		const string BiomeNameLargeField = "m_biomeNameLarge";
		const string PinRootSmallField = "m_pinRootSmall";
		const string PinNameRootSmallField = "m_pinNameRootSmall";
		const string SmallMarkerField = "m_smallMarker";
		const string SmallShipMarkerField = "m_smallShipMarker";
		const string BiomeNameSmallField = "m_biomeNameSmall";
		static readonly string[] s_largeChrome = { PinRootLargeField, PinNameRootLargeField, LargeMarkerField, LargeShipMarkerField, BiomeNameLargeField };
		static readonly string[] s_smallChrome = { PinRootSmallField, PinNameRootSmallField, SmallMarkerField, SmallShipMarkerField, BiomeNameSmallField };
		readonly UiMinimap _boundMap;
		public NativeMapBindings(UiMinimap map) { _boundMap = map; }
		public RawImage SmallImage { get { return Field(MapImageSmallField) as RawImage; } }
		public RawImage LargeImage { get { return Field(MapImageLargeField) as RawImage; } }
		public GameObject LargeRoot { get { return Object(LargeRootField); } }
		/// <summary>
		/// Fields are looked up by name. A missing field or an unbound value gives null rather than
		/// an error.
		/// </summary>
		object Field(string name) { return _boundMap.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(_boundMap); }
		GameObject Object(string name) { object value = Field(name); return value is GameObject game ? game : (value as Component)?.gameObject; }
		/// <summary>
		/// This can yield null for chrome elements that the map does not have.
		/// </summary>
		public IEnumerable<GameObject> Chrome(bool big) { foreach (string name in big ? s_largeChrome : s_smallChrome) yield return Object(name); }
	}
	sealed class NoteDialog
	{
		sealed class Receiver : TextReceiver
		{
			readonly string _text; readonly Action<string> _accept;
			public Receiver(string text, Action<string> accept) { _text = text; _accept = accept; }
			public string GetText() { return _text; }
			public void SetText(string value) { _accept(value); }
		}
		/// <summary>
		/// Text is capped at 80 characters. If there is no TextInput instance, accept is never
		/// called.
		/// </summary>
		public void Request(string text, string prompt, Action<string> accept) { if (TextInput.instance) TextInput.instance.RequestText(new Receiver(text, accept), prompt, 80); }
	}
	/// <summary>
	/// Re-checks recorded traversals against the current scan, one coroutine step per Tick.
	/// </summary>
	sealed class ObservedTraversalReplay
	{
		readonly GeometryPhysics _physics;
		readonly JumpEvaluator _jumps;
		ScanResult _scan;
		IEnumerator<object> _work;
		int _count = -1;
		public ObservedTraversalReplay(GeometryPhysics physics) { _physics = physics; _jumps = new JumpEvaluator(physics); }
		public bool Ready { get { return _scan != null && _work == null; } }
		public void Tick(ScanResult scan, List<TraversalProof> proofs)
		{
			// Restarts from scratch when the scan instance changes or proofs are added or removed.
			if (!ReferenceEquals(_scan, scan) || _count != proofs.Count) { Reset(); _scan = scan; _count = proofs.Count; _work = Replay(scan, proofs).GetEnumerator(); }
			Advance();
		}
		void Advance()
		{
			if (_work == null) return;
			FrameWorkBudget budget = _physics.Work; budget.BeginFrame(); budget.Resume();
			// The budget is paused in finally, even if a step throws.
			try { if (!_work.MoveNext()) { _work.Dispose(); _work = null; } } finally { budget.Pause(); }
		}
		IEnumerable<object> Replay(ScanResult scan, List<TraversalProof> proofs)
		{
			for (int i = 0; i < proofs.Count; i++)
			{
				while (!_physics.Work.TryStartWork()) { yield return null; _physics.Work.BeginFrame(); }
				foreach (object step in Rebind(scan, proofs[i])) yield return step;
			}
			RemoveDuplicates(proofs);
			// Records the count after de-duplication so that the shrink does not restart the
			// replay on the next Tick.
			_count = proofs.Count;
		}
		IEnumerable<object> Rebind(ScanResult scan, TraversalProof proof)
		{
			int from = TraversalEndpointLocator.Find(scan, proof.from), to = TraversalEndpointLocator.Find(scan, proof.to);
			// Proofs whose endpoints fall outside the scan, or onto a single node, are left
			// unbound.
			if (from < 0 || to < 0) yield break;
			if (from == to) yield break;
			bool clear = false;
			foreach (object step in _jumps.Observed(UnityPoints.V(scan.Graph.Nodes[from].Position), UnityPoints.V(scan.Graph.Nodes[to].Position), _physics.Work, value => clear = value))
				yield return step;
			PublishResult(scan, proof, from, to, clear);
		}
		static void PublishResult(ScanResult scan, TraversalProof proof, int from, int to, bool clear)
		{
			if (clear) { ObservedTraversalBinding.Bind(scan.Graph, scan.TraversalCandidates, proof, from, to); return; }
			ValueTuple<string, string> key = (scan.Graph.Nodes[from].Key, scan.Graph.Nodes[to].Key);
			// Verified is cleared on the edge object itself before it is dropped from the
			// candidates, so any other holder of that edge sees it as unverified.
			if (scan.TraversalCandidates.TryGetValue(key, out NavEdge edge)) edge.Verified = false;
			scan.TraversalCandidates.Remove(key);
		}
		static void RemoveDuplicates(List<TraversalProof> proofs)
		{
			HashSet<ValueTuple<string, string>> seen = new HashSet<ValueTuple<string, string>>();
			// Walking backwards keeps indices valid during removal and keeps the last proof for
			// each endpoint pair.
			for (int i = proofs.Count - 1; i >= 0; i--) if (!seen.Add((Point.Key(proofs[i].from), Point.Key(proofs[i].to)))) proofs.RemoveAt(i);
		}
		public void Reset() { _work?.Dispose(); _work = null; _scan = null; _count = -1; }
	}
}
