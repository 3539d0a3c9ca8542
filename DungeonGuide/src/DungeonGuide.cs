/*
 * Plugin entry point. Awake builds the whole object graph by hand (settings, text, physics,
 * session storage, runtime, navigation, commands, input and map presentation), then links the
 * parts through events and game hooks. Unity's Update, LateUpdate and OnGUI forward to the game
 * loop through Guard, so an exception in one frame is caught and logged with throttling instead of
 * propagating. OnDestroy disposes the hooks and the loop and nulls them, after which the forwarded
 * calls do nothing.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.IO;
using UnityEngine;

namespace DungeonGuide
{
    [BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
    public sealed class DungeonGuide : BaseUnityPlugin
    {
        private GuideGameLoop _loop;
        private MapHooks _hooks;
        private WorldChangeHooks _changes;
        private DungeonEntranceHooks _entranceHooks;
        /// <summary>
        /// Unscaled time before which further frame exceptions are not logged.
        /// </summary>
        private float _nextError;

        private void Awake()
        {
            var language = new GameLanguage();
            var text = new GuideText(language.Current);
            var settings = new GuideSettings(Config);
            var notice = new UserNotice();
            var mapState = CreateMapState(settings);
            var physics = new GeometryPhysics();
            var locator = new GraphLocator(physics);
            var lifecycle = CreateSessionLifecycle(notice, text);
            var entrances = new DungeonEntranceRecorder();
            var runtime = CreateRuntime(settings, physics, locator, lifecycle, notice, text, entrances);
            // The recorder is handed to the runtime's locator and also reports back to the runtime
            // through this event, so the subscription has to wait until the runtime exists.
            entrances.Observed += runtime.EntranceObserved;
            var policy = new FloorNavigationPolicy();
            var numbering = new FloorNumbering(language.Current);
            var navigation = new NavigationCoordinator(new RoutePlanner(), locator, policy,
                new GrappleFallbackSearch(physics));
            var route = new RouteCursor();
            var chestActions = CreateChestActions(locator, lifecycle, notice, text);
            chestActions.DestinationRequested += navigation.ToChest;
            var waypointActions = new WaypointActions(runtime, lifecycle, navigation, new NoteDialog(), notice, text);
            var commands = new CommandDispatcher(runtime, mapState, navigation, chestActions, waypointActions,
                settings, notice, policy, text);
            var input = new InputRouter(settings, commands.Execute);
            var texture = new MapTextureRenderer(new MapExtentFitter());
            var maps = new NativeMapPresenter(mapState, texture, new MapViewportController(), numbering, commands.Execute,
                new MapTargetSelector(navigation.ToChest, waypointActions), text);
            // _loop must exist before ViewChanged can be pointed at its RefreshView.
            _loop = new GuideGameLoop(runtime, mapState, input, chestActions, navigation, texture, maps,
                new OverlayPresenter(texture, numbering, text), new NavigationHud(new NavigationInstructionFormatter(route, numbering, text)),
                new DynamicRouteValidator(physics, route, text));
            commands.ViewChanged += _loop.RefreshView;
            commands.FitRequested += maps.Center;
            InstallMapHooks(maps, mapState, runtime, settings);
            InstallWorldChangeHooks(runtime);
            // Entrance hook events go to the recorder, and hook errors go to the plugin log.
            _entranceHooks = new DungeonEntranceHooks(entrances.Observe, e => Logger.LogError(e));
            Logger.LogInfo("Valheim Dungeon Guide 0.1.2.681-dev.1+6c1a03dc8674c116f621c709a674400ec00a44c7 loaded. M: map; Alt+M: World/Dungeon; F6: optional overlay. Explored-only by default.");
        }

        private void Update() => Guard(() => _loop?.Tick());
        private void LateUpdate() => Guard(() => _loop?.LateTick());
        private void OnGUI() => Guard(() => _loop?.Draw());

        /// <summary>
        /// Catches every exception from the wrapped call, so one failing frame does not stop later
        /// frames.
        /// </summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception error)
            {
                // Repeating an identical frame exception can freeze the client;
                // report at most once every five seconds.
                if (Time.unscaledTime >= _nextError)
                {
                    _nextError = Time.unscaledTime + 5f;
                    Logger.LogError(error);
                }
            }
        }

        /// <summary>
        /// Quitting disposes only the loop; OnDestroy disposes everything.
        /// </summary>
        private void OnApplicationQuit() => _loop?.Dispose();
        /// <summary>
        /// Hooks are disposed before the loop, and each field is nulled so the ?. calls in the
        /// frame methods and in OnApplicationQuit become no-ops.
        /// </summary>
        private void OnDestroy()
        {
            _entranceHooks?.Dispose();
            _entranceHooks = null;
            _changes?.Dispose();
            _changes = null;
            _hooks?.Dispose();
            _hooks = null;
            _loop?.Dispose();
            _loop = null;
        }

        private static MapViewState CreateMapState(GuideSettings settings) =>
            new MapViewState { RevealAll = settings.RevealAll.Value };

        /// <summary>
        /// These verifiers are separate instances from the ones given to restored-passage
        /// validation in CreateRuntime, so each damage probe keeps its own per-frame cache.
        /// </summary>
        private static GeometryScanner CreateScanner(GeometryPhysics physics) =>
            new GeometryScanner(physics, new PassageEvaluator(physics, new DoorPassageVerifier(),
                new BreakablePassageVerifier(new DestructibleDamageProbe())), new JumpEvaluator(physics));

        private SessionLifecycle CreateSessionLifecycle(UserNotice notice, GuideText text)
        {
            // Run data lives in a DungeonGuide folder under the BepInEx config path; cached
            // geometry uses a Geometry subfolder of it.
            var root = Path.Combine(Paths.ConfigPath, "DungeonGuide");
            return new SessionLifecycle(new JsonRunRepository(root, new SaveMigration()), Logger, notice, text);
        }

        private GuideRuntime CreateRuntime(GuideSettings settings, GeometryPhysics physics, GraphLocator locator,
            SessionLifecycle lifecycle, UserNotice notice, GuideText text, DungeonEntranceRecorder entrances)
        {
            var scanner = CreateScanner(physics);
            return new GuideRuntime(this, settings, new DungeonLocator(text, entrances), new DungeonActivationPolicy(), scanner,
                new FloorDetector(new FloorLandingDetector()), lifecycle, new ExplorationRecorder(physics, settings),
                new TraversalRecorder(new ObservedTraversalReplay(physics), new TraversalProofVerifier()),
                Logger, notice, new DungeonGeometrySessions(settings,
                    new GeometryCacheRepository(Path.Combine(Paths.ConfigPath, "DungeonGuide", "Geometry")),
                    Logger, new RestoredPassageValidation(physics, new DoorPassageVerifier(),
                        new BreakablePassageVerifier(new DestructibleDamageProbe()))));
        }

        private static ChestActions CreateChestActions(GraphLocator locator, SessionLifecycle lifecycle, UserNotice notice,
            GuideText text)
        {
            return new ChestActions(new ChestSelector(new ChestTargetPolicy()), new ChestSnapshotReader(),
                new NoteDialog(), locator, lifecycle, notice, text);
        }

        private void InstallMapHooks(NativeMapPresenter maps, MapViewState view, GuideRuntime runtime, GuideSettings settings)
        {
            // The callbacks report whether the dungeon map is showing, switch the view away from
            // the dungeon, and tell whether the world key is pressed while a session is active.
            _hooks = new MapHooks(() => maps.DungeonVisible, () => view.Dungeon = false,
                () => runtime.Session != null && settings.World.Value.IsDown());
        }

        private void InstallWorldChangeHooks(GuideRuntime runtime)
        {
            // Destruction events pass through DestructionRecorder, which picks the runtime's
            // geometry-change or door-change callback; door events go straight to the runtime.
            var destruction = new DestructionRecorder(() => runtime.Session, runtime.GeometryChanged, runtime.DoorChanged);
            _changes = new WorldChangeHooks(runtime.DoorObserved, destruction.Observe,
                e => Logger.LogError(e));
        }
    }
}
