/*
 * A command-line driver that creates the plugin component the way the loader does, builds a small
 * game scene, and then plays a text script line by line. Each command becomes scene objects,
 * player movement, input events or a printed report. Main picks the script and config folder, Run
 * redirects console output, and Host owns the scene and dispatches commands in Do. Most commands
 * advance frames through UnityHost, so the plugin's per-frame work runs between script steps. At
 * the end the number of still-patched game methods is printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Plugin = global::DungeonGuide.DungeonGuide;

namespace DungeonGuide.Example
{
    // The loader's and the game's part: loads the plugin as BepInEx does and plays the game from a command script.
    public static class Program
    {
        /// <summary>
        /// The config folder defaults to BepInEx/config under the working directory, and --config
        /// takes the next argument instead. Any other argument becomes the script path, with the
        /// last one winning. A path of "-" or no path at all reads standard input.
        /// </summary>
        public static void Main(string[] args)
        {
            string config = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"), file = null;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--config" && i + 1 < args.Length) config = args[++i];
                else file = args[i];
            using TextReader script = file == null || file == "-" ? Console.In : new StreamReader(file);
            Run(script, Console.Out, config);
        }

        // Plays the script to its end (or quit) with everything printed going to output.
        public static void Run(TextReader script, TextWriter output, string configDir)
        {
            // Console.Out is swapped so that everything Host and the plugin print goes to the
            // given writer. The finally block restores the previous writer even when Play throws.
            var console = Console.Out;
            Console.SetOut(output);
            try { new Host(configDir).Play(script); }
            finally { Console.SetOut(console); }
        }
    }

    internal sealed class Host
    {
        /// <summary>
        /// WalkSpeed is in metres per second for walk. JumpSpeed sets a jump's horizontal speed,
        /// and JumpApex is the peak height above the straight line from start to target.
        /// </summary>
        private const float WalkSpeed = 4f, JumpSpeed = 5f, JumpApex = 1.2f;
        /// <summary>
        /// Script names are matched case-insensitively. Placing an object under a name already used
        /// replaces the entry, so later commands reach only the newest object with that name.
        /// </summary>
        private readonly Dictionary<string, GameObject> _named = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Plugin _plugin;
        private DungeonGenerator _dungeon;
        /// <summary>
        /// _dialog remembers whether the text dialog was visible after the last frame, so Frame
        /// prints it once as it opens. _quit stops Play from reading further lines.
        /// </summary>
        private bool _dialog, _quit;

        public Host(string config)
        {
            UnityHost.Reset();
            Localization.instance = new Localization();
            global::Game.m_worldLevel = 0;
            // The config path is set before the plugin component is added, so that the plugin's
            // Awake, which runs during AddComponent, already sees it.
            BepInEx.Paths.ConfigPath = config;
            // The loader: its manager object with the plugin component (Awake runs now).
            _plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            // The game: a loaded world, its zones, and its GUI canvas with the map, notices, text dialog, inventory and chat.
            new GameObject("_ZNet").AddComponent<ZNet>().m_worldUID = 1;
            new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
            var gui = Screenful("GUI", null);
            gui.gameObject.AddComponent<Canvas>();
            // Each of these game UI components gets its own full-screen child of the GUI canvas.
            foreach (var type in new[] { typeof(Minimap), typeof(MessageHud), typeof(TextInput), typeof(InventoryGui), typeof(Chat) })
                Screenful(type.Name, gui).gameObject.AddComponent(type);
        }

        // A UI rect that fills its parent (the screen at the root).
        private static RectTransform Screenful(string name, Transform parent)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        public void Play(TextReader script)
        {
            // Every line read is counted, including blank and comment-only ones, so error messages
            // give the script's real line number.
            int number = 0;
            for (string line; !_quit && (line = script.ReadLine()) != null;)
            {
                number++;
                // Everything after # is a comment; the stripped line is echoed before it runs.
                line = line.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                // Splitting on null separators splits on any whitespace. The raw line is passed
                // too for commands that take free text. Only the exception types listed below are
                // reported and skipped; any other type ends the run.
                try { Do(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries), line); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException
                    || e is KeyNotFoundException || e is InvalidOperationException || e is NullReferenceException)
                {
                    Console.WriteLine($"line {number}: {e.Message}");
                }
            }
            // A script that ends without a quit command still quits, so the shutdown and the patch
            // count happen.
            if (!_quit) Quit();
        }

        /// <summary>
        /// Commands that need the player throw InvalidOperationException until spawn has run, and
        /// Play reports it as a line error.
        /// </summary>
        private static Player Me => Player.m_localPlayer ? Player.m_localPlayer : throw new InvalidOperationException("no player; spawn first");
        /// <summary>
        /// The invariant culture makes "1.5" parse the same way under any system locale.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static Vector3 V(string[] a, int i) => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));
        /// <summary>
        /// The split stops after words + 1 pieces, so the final piece keeps its inner spacing. For
        /// example, Rest("button Floor up", 1) gives "Floor up".
        /// </summary>
        private static string Rest(string line, int words) =>
            string.Join(" ", line.Split((char[])null, words + 1, StringSplitOptions.RemoveEmptyEntries).Skip(words));

        private static Bounds Box(string[] a, int i)
        {
            // The six numbers from index i are two opposite corners in either order. Starting from
            // an empty box at the first corner and encapsulating the second gives their bounds: 0
            // 0 0 2 3 4 gives centre (1, 1.5, 2) and size (2, 3, 4).
            var box = new Bounds(V(a, i), Vector3.zero);
            box.Encapsulate(V(a, i + 3));
            return box;
        }

        /// <summary>
        /// Dispatches on the first word, case-insensitively, and reads arguments by position. A
        /// missing argument throws IndexOutOfRangeException and an unparsable number throws
        /// FormatException; Play reports both.
        /// </summary>
        private void Do(string[] a, string line)
        {
            switch (a[0].ToLowerInvariant())
            {
                // World
                case "box": Solid(a[1], Box(a, 2)); break;
                case "door":
                    var door = Solid(a[1], Box(a, 2)).AddComponent<Door>();
                    door.gameObject.AddComponent<ZNetView>();
                    // An optional ninth word names the door's key item: an inactive prefab object
                    // gets an ItemDrop, and its item takes that word as its name.
                    if (a.Length > 8) door.m_keyItem = Prefab(a[8]).AddComponent<ItemDrop>();
                    // The name is set only when a key item exists, tested with Unity's bool
                    // conversion.
                    if (door.m_keyItem) door.m_keyItem.m_itemData.m_shared.m_name = a[8];
                    // The game applies a loaded door's stored state (closed).
                    door.SetState(0);
                    break;
                case "breakable":
                    var breakable = Solid(a[1], Box(a, 2)).AddComponent<Destructible>();
                    breakable.gameObject.AddComponent<ZNetView>();
                    breakable.m_health = F(a[8]);
                    // The optional tenth word is the minimum tool tier, 0 when absent.
                    breakable.m_minToolTier = a.Length > 9 ? int.Parse(a[9]) : 0;
                    break;
                case "chest": Chest(a); break;
                case "dungeon":
                    // The dungeon is placed at the box centre with the box size. Rooms attach to
                    // the newest dungeon, so a room before any dungeon throws
                    // NullReferenceException, which Play reports.
                    _dungeon = Place(a[1], Box(a, 2).center).AddComponent<DungeonGenerator>();
                    _dungeon.m_size = Box(a, 2).size;
                    break;
                case "room":
                    var room = Place(a[1], Box(a, 2).center).AddComponent<Room>();
                    room.m_size = Box(a, 2).size;
                    // worldPositionStays true keeps the room at its placed world position under
                    // the dungeon.
                    room.transform.SetParent(_dungeon.transform, true);
                    _dungeon.m_rooms.Add(room);
                    break;
                // give takes a name, a kind (tool, weapon or grapple) and an optional tier that
                // defaults to 0.
                case "give": Me.GetInventory().AddItem(Item(a[1], a[2], a.Length > 3 ? int.Parse(a[3]) : 0)); break;
                // Removes every item whose name matches exactly, directly from the inventory's
                // item list.
                case "take": Me.GetInventory().GetAllItems().RemoveAll(i => i.m_shared.m_name == a[1]); break;
                case "language": Localization.instance.SetLanguage(a[1]); break;
                case "world": ZNet.instance.m_worldUID = long.Parse(a[1], CultureInfo.InvariantCulture); break;
                // Player and time
                case "spawn":
                    // spawn reuses an existing local player and only moves it.
                    var player = Player.m_localPlayer ? Player.m_localPlayer : new GameObject("Player").AddComponent<Player>();
                    player.transform.position = V(a, 1);
                    break;
                case "enter":
                    // The game's teleport through a dungeon entrance.
                    var entrance = new GameObject("Entrance").AddComponent<Teleport>();
                    entrance.m_target = V(a, 1);
                    // Interact runs the patched game method, so entrance hooks see the arrival.
                    // The entrance object is then destroyed and one frame runs.
                    entrance.Interact(Me);
                    UnityEngine.Object.Destroy(entrance.gameObject);
                    Frame();
                    break;
                case "walk": Walk(V(a, 1)); break;
                case "jump": Jump(V(a, 1)); break;
                case "jumpforce": Me.m_jumpForce = F(a[1]); break;
                case "face": Me.transform.rotation = Quaternion.Euler(0f, F(a[1]), 0f); break;
                // Seconds are rounded to the nearest whole number of frames of
                // UnityHost.FrameSeconds, so a wait shorter than half a frame runs none.
                case "wait": for (int i = Mathf.RoundToInt(F(a[1]) / UnityHost.FrameSeconds); i > 0; i--) Frame(); break;
                // Input
                case "key": Hold(Keys(a[1]), Frame); break;
                case "map":
                    // Any word other than open switches to the small map.
                    Minimap.instance.SetMapMode(a[1] == "open" ? Minimap.MapMode.Large : Minimap.MapMode.Small);
                    Frame();
                    break;
                case "click":
                    // Words after the two coordinates are modifier keys held during the click,
                    // except "right", which picks mouse button 1 instead of 0.
                    var mods = a.Skip(3).Where(w => w != "right").SelectMany(Keys).ToArray();
                    Hold(mods, () => Click(MapPoint(F(a[1]), F(a[2])), a.Contains("right") ? 1 : 0));
                    break;
                case "drag": Drag(MapPoint(F(a[1]), F(a[2])), MapPoint(F(a[3]), F(a[4]))); break;
                case "wheel":
                    // The pointer is first moved to the map's centre so that the scroll lands on
                    // the map.
                    Pointer(MapPoint(0.5f, 0.5f));
                    UnityHost.Wheel(F(a[1]));
                    Frame();
                    break;
                case "button": Press(Rest(line, 1)); break;
                // aim with no name clears the hovered object.
                case "aim": Me.m_hovering = a.Length > 1 ? _named[a[1]] : null; break;
                case "open":
                    InventoryGui.instance.Show(_named[a[1]].GetComponent<Container>());
                    Frame();
                    break;
                case "close":
                    InventoryGui.instance.Hide();
                    Frame();
                    break;
                case "type":
                    if (!TextInput.IsVisible()) throw new InvalidOperationException("no text dialog is open");
                    TextInput.instance.setText(Rest(line, 1));
                    TextInput.instance.OnEnter();
                    Frame();
                    break;
                case "mapclick":
                    // The map's m_handled count is compared before and after the call to tell
                    // whether the game's own click code ran or the click was held back.
                    int handled = Minimap.instance.m_handled.Count;
                    Minimap.instance.OnMapLeftClick();
                    Console.WriteLine(Minimap.instance.m_handled.Count > handled
                        ? "mapclick: the game's map handled the click" : "mapclick: held back from the game's map");
                    Frame();
                    break;
                case "showpoint":
                    Minimap.instance.ShowPointOnMap(Me.transform.position);
                    Frame();
                    break;
                // Changes
                case "opendoor": _named[a[1]].GetComponent<Door>().SetState(1); Frame(); break;
                case "closedoor": _named[a[1]].GetComponent<Door>().SetState(0); Frame(); break;
                case "destroy": _named[a[1]].GetComponent<Destructible>().Destroy(new HitData()); Frame(); break;
                // Output
                case "show": Show(); break;
                case "dump": Dump(Rest(line, 1)); break;
                case "quit": Quit(); break;
                default: throw new ArgumentException("unknown command " + a[0]);
            }
        }

        /// <summary>
        /// Runs one frame. It prints the dialog's topic and text each time the dialog turns
        /// visible, and on hiding it only updates _dialog without printing.
        /// </summary>
        private void Frame()
        {
            UnityHost.Frame();
            // A frame takes real time too, so the plugin's background work (floor analysis, cache I/O) keeps pace.
            System.Threading.Thread.Sleep(1);
            // When visibility has not changed since the last frame, nothing is printed.
            if (_dialog == TextInput.IsVisible()) return;
            _dialog = !_dialog;
            if (_dialog) Console.WriteLine($"[Dialog] {TextInput.instance.m_topic}: {TextInput.instance.m_text}");
        }

        private void Quit()
        {
            UnityHost.Quit();
            _quit = true;
            // Counts the game methods that still carry any prefix, postfix, transpiler or
            // finalizer after shutdown.
            Console.WriteLine($"quit: {Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).Count(p => p.Prefixes.Count
                + p.Postfixes.Count + p.Transpilers.Count + p.Finalizers.Count > 0)} game methods still patched");
        }

        private GameObject Place(string name, Vector3 at)
        {
            var o = new GameObject(name);
            o.transform.position = at;
            // Registering replaces any earlier entry with the same name.
            return _named[name] = o;
        }

        private GameObject Solid(string name, Bounds box)
        {
            var o = Place(name, box.center);
            o.AddComponent<BoxCollider>().size = box.size;
            return o;
        }

        // An object the game keeps out of the world (a prefab): inactive, so nothing finds it.
        private static GameObject Prefab(string name)
        {
            var o = new GameObject(name);
            o.SetActive(false);
            return o;
        }

        private void Chest(string[] a)
        {
            var chest = Place(a[1], V(a, 2)).AddComponent<Container>();
            chest.m_name = a[1];
            chest.gameObject.AddComponent<ZNetView>();
            var body = chest.gameObject.AddComponent<BoxCollider>();
            // The chest's collider is 1.2 × 0.8 × 0.8 and is raised by 0.4, so its bottom sits at
            // the chest's position.
            body.center = new Vector3(0f, 0.4f, 0f);
            body.size = new Vector3(1.2f, 0.8f, 0.8f);
            // Contents follow the position as count-name pairs from index 5, and an unpaired
            // trailing word is ignored. "chest c1 0 0 0 3 coins 1 ruby" adds 3 coins and 1 ruby.
            for (int i = 5; i + 1 < a.Length; i += 2)
            {
                var item = new ItemDrop.ItemData { m_stack = int.Parse(a[i]) };
                item.m_shared.m_name = a[i + 1];
                chest.GetInventory().AddItem(item);
            }
        }

        // A tool breaks (pickaxe and chop damage), a weapon cuts (slash), a grapple shoots a hook on a 30 m rope.
        private static ItemDrop.ItemData Item(string name, string kind, int tier)
        {
            var item = new ItemDrop.ItemData();
            var shared = item.m_shared;
            shared.m_name = name;
            shared.m_toolTier = tier;
            shared.m_attack.m_attackAnimation = "swing";
            switch (kind)
            {
                case "tool":
                    shared.m_itemType = ItemDrop.ItemData.ItemType.Tool;
                    shared.m_damages.m_pickaxe = shared.m_damages.m_chop = 20f;
                    break;
                case "weapon":
                    shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
                    shared.m_damages.m_slash = 20f;
                    break;
                case "grapple":
                    shared.m_itemType = ItemDrop.ItemData.ItemType.Tool;
                    shared.m_attack.m_attackType = Attack.AttackType.Projectile;
                    shared.m_attack.m_projectileVel = 40f;
                    var hook = Prefab(name + "_projectile").AddComponent<Projectile>();
                    hook.m_ttl = 1.5f;
                    hook.m_gravity = 2f;
                    hook.m_spawnOnHit = Prefab(name + "_point");
                    hook.m_spawnOnHit.AddComponent<GrapplingPoint>().m_maxLength = 30f;
                    shared.m_attack.m_attackProjectile = hook.gameObject;
                    break;
                default: throw new ArgumentException("item kind is tool, weapon or grapple");
            }
            return item;
        }

        /// <summary>
        /// Names are joined by + and parsed against KeyCode case-insensitively, so "leftshift+f7"
        /// works. An unknown name throws ArgumentException, which Play reports. The key command
        /// holds all of them down for one frame.
        /// </summary>
        private static KeyCode[] Keys(string keys) =>
            keys.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();

        // Keys go down, the action runs its frames, the keys come up.
        private static void Hold(KeyCode[] keys, Action action)
        {
            foreach (var k in keys) UnityHost.KeyDown(k);
            action();
            foreach (var k in keys) UnityHost.KeyUp(k);
        }

        private static void Face(Vector3 direction)
        {
            // The player turns only when the horizontal direction is longer than 0.001 m (squared
            // 1e-6), so a zero step keeps the heading. Yaw 0 faces +z.
            if (direction.x * direction.x + direction.z * direction.z > 1e-6f)
                Me.transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0f);
        }

        // The floor under a point: the highest surface from a step's height above down 4 m.
        private static float? Ground(Vector3 at, float from) =>
            Physics.Raycast(new Vector3(at.x, from + 0.6f, at.z), Vector3.down, out var hit, 4.6f, Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore) ? hit.point.y : null;

        /// <summary>
        /// Moves at most WalkSpeed × FrameSeconds per frame along the horizontal line to the
        /// target, one frame per step, and the final step lands exactly on the target.
        /// </summary>
        private void Walk(Vector3 target)
        {
            var body = Me.transform;
            while (true)
            {
                var way = target - body.position;
                way.y = 0f;
                float step = WalkSpeed * UnityHost.FrameSeconds;
                bool last = way.magnitude <= step;
                var next = last ? target : body.position + way.normalized * step;
                // Ground casts from 0.6 m above the current height down to 4 m below it. Starting
                // at height 2, it covers 2.6 down to -2, so steps up to 0.6 m and drops up to 4 m
                // follow the floor. With no hit, the final step takes the target's height and
                // earlier steps keep the current height.
                next.y = Ground(next, body.position.y) ?? (last ? target.y : body.position.y);
                Face(way);
                body.position = next;
                Frame();
                if (last) return;
            }
        }

        private void Jump(Vector3 target)
        {
            var body = Me.transform;
            var start = body.position;
            var way = target - start;
            Face(new Vector3(way.x, 0f, way.z));
            // The frame count is the horizontal distance at 5 m/s divided by the frame time, and
            // never fewer than 24, so short hops still arc visibly.
            int frames = Mathf.Max(24, Mathf.RoundToInt(new Vector2(way.x, way.z).magnitude / JumpSpeed / UnityHost.FrameSeconds));
            for (int i = 1; i <= frames; i++)
            {
                float t = (float)i / frames;
                // The arc term 4 · JumpApex · t(1 − t) is 0 at both ends and peaks at t = 0.5 with
                // 4 × 1.2 × 0.25 = 1.2 m above the straight line.
                body.position = Vector3.Lerp(start, target, t) + Vector3.up * (4f * JumpApex * t * (1f - t));
                Frame();
            }
        }

        // The point (u, v) of the large map's image on the screen: the plugin's floor plan while shown, else the game's map.
        private static Vector2 MapPoint(float u, float v)
        {
            // u and v are fractions of the image's screen rect measured from rect.min, so (0.5,
            // 0.5) is its centre.
            var image = Plan(out _) is RawImage plan && plan.gameObject.activeInHierarchy ? plan : Minimap.instance.m_mapImageLarge;
            var rect = UnityHost.ScreenRect(image.rectTransform);
            return rect.min + Vector2.Scale(rect.size, new Vector2(u, v));
        }

        private static RawImage Plan(out RawImage markers)
        {
            // The plugin's image is found by name, as FloorPlan directly under DungeonGuideLayer,
            // including inactive children. Markers is looked up among the plan's children, and
            // both come back null when there is no map.
            var plan = Minimap.instance ? Minimap.instance.m_mapImageLarge.GetComponentsInChildren<RawImage>(true)
                .FirstOrDefault(r => r.name == "FloorPlan" && r.transform.parent.name == "DungeonGuideLayer") : null;
            markers = plan ? plan.GetComponentsInChildren<RawImage>(true).FirstOrDefault(r => r.name == "Markers") : null;
            return plan;
        }

        private void Pointer(Vector2 at) => UnityHost.SetMousePosition(at.x, at.y);

        private void Click(Vector2 at, int button)
        {
            Pointer(at);
            Frame();
            UnityHost.MouseDown(button);
            Frame();
            UnityHost.MouseUp(button);
            Frame();
        }

        private void Drag(Vector2 from, Vector2 to)
        {
            Pointer(from);
            Frame();
            UnityHost.MouseDown(0);
            Frame();
            // Ten pointer steps with a frame each, so the map sees continuous motion rather than a
            // jump.
            for (int i = 1; i <= 10; i++)
            {
                Pointer(Vector2.Lerp(from, to, i / 10f));
                Frame();
            }
            UnityHost.MouseUp(0);
            Frame();
        }

        private void Press(string label)
        {
            // Searches every active Button and matches the trimmed text of its first TMP_Text
            // child, ignoring case. When nothing matches, the error lists the labels that are
            // shown.
            var buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None);
            var button = buttons.FirstOrDefault(b => string.Equals(Label(b), label, StringComparison.OrdinalIgnoreCase));
            if (!button)
                throw new ArgumentException($"no button \"{label}\"; shown: {string.Join(", ", buttons.Select(Label))}");
            // A disabled button is refused, since a player could not click it either.
            if (!button.interactable) throw new InvalidOperationException($"button \"{label}\" is disabled");
            button.onClick.Invoke();
            Frame();
        }

        private static string Label(Button button) => button.GetComponentInChildren<TMP_Text>()?.text.Trim() ?? "";

        /// <summary>
        /// Reads a non-public instance field by name; a null owner or an absent field gives null.
        /// </summary>
        private static object Get(object owner, string field) =>
            owner?.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(owner);

        private void Show()
        {
            // _loop is null while the plugin is not running; the runtime, navigator and view state
            // are read through it.
            var loop = Get(_plugin, "_loop");
            if (loop == null)
            {
                Console.WriteLine("show: the plugin is not running");
                return;
            }
            var session = ((GuideRuntime)Get(loop, "_runtime")).Session;
            var navigation = (NavigationCoordinator)Get(loop, "_navigator");
            var view = (MapViewState)Get(loop, "_view");
            var heights = string.Join(", ", session?.Floors.Select(f => f.ToString("0.0", CultureInfo.InvariantCulture)) ?? new string[0]);
            Console.WriteLine(session == null ? "session: none" : $"session: {session.Area.Label} ({session.Area.Id}"
                + $"{(session.Area.IsManual ? ", manual" : "")}{(session.ReadOnly ? ", read-only" : "")}), floors {session.Floors.Count} [{heights}], "
                + $"nodes {session.Scan?.Graph.Nodes.Count ?? 0}{(session.Scanning ? ", scanning" : "")}, chests "
                + string.Join(", ", session.Data.chests.Select(c => $"{c.label} ({c.contents}{(c.discovered ? ", seen" : "")}"
                    + $"{(c.collect ? ", to collect" : "")}{(c.done ? ", collected" : "")})")));
            var route = navigation.Route;
            var nodes = session?.Scan?.Graph.Nodes;
            float length = 0f;
            // The route holds node indices, and its length sums the straight distances between
            // consecutive nodes. Without a scan it stays 0.
            for (int i = 1; nodes != null && i < route.Count; i++) length += Point.Distance(nodes[route[i - 1]].Position, nodes[route[i]].Position);
            Console.WriteLine($"navigation: {navigation.Goal} ({navigation.Status}), route {route.Count} nodes, "
                + $"{length.ToString("0.0", CultureInfo.InvariantCulture)} m{(navigation.RequiresGrapple ? ", grapple" : "")}");
            Console.WriteLine("hud: " + string.Join(" | ", UnityHost.Gui.Where(g => g.Text.Length > 0).Select(g => g.Text.Replace("\n", " / "))));
            Console.WriteLine($"map: {(Minimap.IsOpen() ? "large" : "small")}, {(view.Dungeon ? "dungeon" : "world")} view, floor {view.SelectedFloor}"
                + $"{(view.RevealAll ? ", reveal all" : "")}{(view.Overlay ? ", overlay" : "")}{(view.Overview ? ", overview" : "")}"
                + (Player.m_localPlayer ? $", player at {Player.m_localPlayer.transform.position}" : ""));
            // What the plugin's UI shows: its texts in order, buttons in brackets.
            var texts = UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None).Where(t => t.text.Trim().Length > 0)
                .Select(t => t.GetComponentInParent<Button>() ? "[" + t.text.Trim() + "]" : "\"" + t.text.Trim() + "\"");
            // Each text is shown once per object; button labels are bracketed and other texts
            // quoted, with line breaks turned into " / ".
            Console.WriteLine("ui: " + string.Join(" ", texts).Replace("\n", " / "));
            if (TextInput.IsVisible()) Console.WriteLine($"dialog: {TextInput.instance.m_topic}: {TextInput.instance.m_text}");
        }

        // The large map as the player sees it: the layer's background, the floor image and the markers over it, in the shown viewport.
        private static void Dump(string file)
        {
            var plan = Plan(out var markers);
            if (!plan || !(plan.texture is Texture2D floor))
            {
                Console.WriteLine("dump: the large map holds no dungeon floor image");
                return;
            }
            // The output is always 768 × 768. Each pixel samples the plan's uvRect, so the file
            // shows the same viewport as the map.
            const int size = 768;
            var layer = plan.transform.parent;
            Color32 background = layer.GetComponent<Image>().color;
            var sources = new[] { floor, markers ? markers.texture as Texture2D : null }.Where(t => t != null)
                .Select(t => (t.width, t.height, pixels: t.GetPixels32())).ToArray();
            var view = plan.uvRect;
            var image = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Each pixel is sampled at its centre: u = view.x + (x + 0.5) / 768 ×
                    // view.width, and likewise for v. Points outside 0–1 keep the layer's
                    // background.
                    float u = view.x + (x + 0.5f) / size * view.width, v = view.y + (y + 0.5f) / size * view.height;
                    var c = background;
                    if (u >= 0f && u < 1f && v >= 0f && v < 1f)
                        foreach (var (w, h, pixels) in sources) c = Over(c, pixels[(int)(v * h) * w + (int)(u * w)]);
                    image[y * size + x] = c;
                }
            var png = new Texture2D(size, size);
            png.SetPixels32(image);
            File.WriteAllBytes(file, png.EncodeToPNG());
            Console.WriteLine($"dump: {file} (layer {(layer.gameObject.activeInHierarchy ? "shown" : "hidden")}, viewport "
                + $"{view.x:0.00} {view.y:0.00} {view.width:0.00})");
        }

        private static Color32 Over(Color32 under, Color32 over)
        {
            // Straight alpha blend by the top colour's alpha; the result's alpha is the larger of
            // the two. Red 255 at alpha 128 (0.502) over 0 gives 128.
            float a = over.a / 255f;
            byte Mix(byte o, byte u) => (byte)Mathf.RoundToInt(o * a + u * (1f - a));
            return new Color32(Mix(over.r, under.r), Mix(over.g, under.g), Mix(over.b, under.b), Math.Max(over.a, under.a));
        }
    }
}
