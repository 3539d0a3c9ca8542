/*
 * Builds the guide's on-screen UI in the game's native look, plus the route text shown to the
 * player. NativeUi creates RectTransforms, panels, labels and buttons from a GameUiStyle, and the
 * uGUI views use it. NavigationHud draws an immediate-mode box at the bottom of the screen, and
 * NavigationInstructionFormatter decides its title and instruction from the goal, the route and
 * the player's position. OverlayPresenter keeps a corner floor plan on the map canvas and rebuilds
 * it when the Minimap instance or the language flag changes. OverviewGridView keeps one card per
 * floor in a scrolling grid and creates at most one new card per Refresh.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonGuide
{
    // Creates RectTransforms and applies Valheim's native panel, button and text styles.
    internal static class NativeUi
    {
        /// <summary>
        /// Creates a new GameObject with a RectTransform under the given parent and returns that
        /// rect; callers then set its anchors, size and components.
        /// </summary>
        public static RectTransform Rect(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform));
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            // Passing false keeps the new rect's local position and scale, so it lives in the
            // parent's layout space rather than keeping a world pose.
            rectTransform.SetParent(parent, false);
            return rectTransform;
        }

        /// <summary>
        /// The interactive flag becomes the Image's raycastTarget; the overlay passes false so its
        /// background never catches mouse clicks.
        /// </summary>
        public static void Panel(RectTransform rect, GameUiStyle style, bool interactive = true)
        {
            Image image = rect.gameObject.AddComponent<Image>();
            image.sprite = style.PanelSprite;
            image.material = style.PanelMaterial;
            image.type = style.PanelType;
            image.color = style.PanelColor;
            image.raycastTarget = interactive;
        }

        /// <summary>
        /// Places a single-line TextMeshPro label whose top-left corner sits at position, measured
        /// from the parent's top-left, so negative y moves it down.
        /// </summary>
        public static TMP_Text Label(Transform parent,
            GameUiStyle style,
            string text,
            Vector2 position,
            Vector2 size,
            int fontSize = 17)
        {
            RectTransform label = Rect("GuideText", parent);
            label.pivot = label.anchorMin = label.anchorMax = new Vector2(0f, 1f);
            label.anchoredPosition = position;
            label.sizeDelta = size;

            TextMeshProUGUI tmp = label.gameObject.AddComponent<TextMeshProUGUI>();
            tmp.font = style.Font;
            tmp.fontSharedMaterial = style.FontMaterial;
            // Auto-sizing shrinks the text from fontSize down to a floor of 12 to fit the rect;
            // only past that does the ellipsis cut it short.
            tmp.fontSize = tmp.fontSizeMax = fontSize;
            tmp.fontSizeMin = 12f;
            tmp.enableAutoSizing = true;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.text = text;
            tmp.color = style.TextColor;
            tmp.raycastTarget = false;
            tmp.alignment = TextAlignmentOptions.Center;
            return tmp;
        }

        /// <summary>
        /// Returns the caption rather than the Button, so callers reach the button's own rect
        /// through the label's transform parent, as OverviewFloorCard does.
        /// </summary>
        public static TMP_Text Button(Transform parent,
            GameUiStyle style,
            string text,
            System.Action click)
        {
            RectTransform rectTransform = Rect("GuideButton", parent);
            rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0f, 1f);

            Image image = rectTransform.gameObject.AddComponent<Image>();
            image.sprite = style.ButtonSprite;
            image.material = style.ButtonMaterial;
            image.type = style.ButtonType;
            image.color = style.ButtonColor;

            Button button = rectTransform.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.colors = style.Colors;
            button.spriteState = style.Sprites;
            button.transition = style.Transition;
            // Mode None keeps keyboard and gamepad navigation from moving the selection onto this
            // button.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            // A fresh event replaces any existing listeners; the lambda calls click at the moment
            // the button is pressed.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => click());

            // The caption is stretched over the whole button. With its top-left pivot and zero
            // position, the negative sizeDelta leaves an 8-unit gap on the right and a 2-unit gap
            // at the bottom.
            TMP_Text label = Label(rectTransform, style, text, Vector2.zero, Vector2.zero);
            label.rectTransform.anchorMin = Vector2.zero;
            label.rectTransform.anchorMax = Vector2.one;
            label.rectTransform.sizeDelta = new Vector2(-8f, -2f);
            return label;
        }
    }

    internal sealed class NavigationHud
    {
        private readonly NavigationInstructionFormatter _formatter;

        public NavigationHud(NavigationInstructionFormatter formatter)
        {
            _formatter = formatter;
        }

        /// <summary>
        /// Uses immediate-mode GUI calls, so it must run inside an OnGUI pass and redraws the panel
        /// on every such call.
        /// </summary>
        public void Draw(
            DungeonSession session,
            MapViewState view,
            NavigationCoordinator navigator,
            string blockedHint)
        {
            // A copy of the skin's label style, so changing its text colour below does not affect
            // other labels.
            GUIStyle style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 17,
                wordWrap = true,
                alignment = TextAnchor.MiddleCenter
            };
            // Draws nothing without a session, outside a dungeon, with no goal, or before the
            // local player exists.
            if (session == null || !view.Dungeon || navigator.Goal == NavigationGoal.None ||
                !Player.m_localPlayer)
            {
                return;
            }

            // The box is 500 by 106 pixels, centred horizontally, with its top 170 pixels above
            // the screen bottom; on a 1920 by 1080 screen it starts at (710, 910).
            float x = Screen.width / 2f - 250f;
            float y = Screen.height - 170f;
            GUI.Box(new Rect(x, y, 500f, 106f), GUIContent.none);
            GUI.Label(new Rect(x + 8f, y + 4f, 484f, 30f),
                _formatter.Title(session, navigator), style);
            // The colour is set after the title is drawn, so only the instruction turns the
            // grapple colour.
            style.normal.textColor = navigator.RequiresGrapple
                ? MapPalette.GrappleRoute : Color.white;
            GUI.Label(new Rect(x + 8f, y + 35f, 484f, 66f),
                _formatter.Instruction(session, navigator, Player.m_localPlayer, blockedHint), style);
        }
    }

    internal sealed class NavigationInstructionFormatter
    {
        private readonly GuideText _text;
        private readonly RouteCursor _cursor;
        private readonly FloorNumbering _numbering;

        public NavigationInstructionFormatter(
            RouteCursor cursor,
            FloorNumbering numbering,
            GuideText text)
        {
            _text = text;
            _cursor = cursor;
            _numbering = numbering;
        }

        public string Title(DungeonSession session, NavigationCoordinator navigation)
        {
            // The heading depends on the goal kind; None and any other value give an empty title.
            switch (navigation.Goal)
            {
                case NavigationGoal.Explore:
                    return _text.Explore;
                // Chooses the collect or destination prefix from the chest's collect flag, then
                // appends the chest's label.
                case NavigationGoal.Chest:
                    return (navigation.Chest.collect ? _text.CollectChest : _text.ChestDestination) +
                        navigation.Chest.label;
                case NavigationGoal.Waypoint:
                    return navigation.Waypoint.label;
                case NavigationGoal.Entrance:
                    return session.Area.Entrance.HasValue
                        ? _text.EntranceRoom : _text.UnknownEntrance;
                case NavigationGoal.Floor:
                    return FloorTitle(session, navigation);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Checks in a fixed order: a blocked hint, then an empty route (status text), arrival at
        /// the last node, a special passage, and finally a turn direction with distance.
        /// </summary>
        public string Instruction(
            DungeonSession session,
            NavigationCoordinator navigation,
            Player player,
            string blockedHint)
        {
            if (!string.IsNullOrEmpty(blockedHint))
            {
                return blockedHint;
            }
            var route = navigation.Route;
            if (route.Count == 0)
            {
                return navigation.SearchingGrapple
                    ? _text.SearchingGrapple : StatusInstruction(session, navigation.Status);
            }

            NavGraph graph = session.Scan.Graph;
            // Index into the route of the node nearest the player, as decided by RouteCursor.
            int nearest = _cursor.Nearest(graph, route, UnityPoints.P(player.transform.position));
            // Clamped to the last index, so at the end of the route next equals nearest. For
            // example, with 5 nodes and nearest 4, next stays 4.
            int next = System.Math.Min(nearest + 1, route.Count - 1);
            NavNode from = graph.Nodes[route[nearest]];
            NavNode to = graph.Nodes[route[next]];
            // Can be null when no edge leads from the current node to the next one, such as when
            // both indices are the same; PassageInstruction handles a null edge.
            NavEdge edge = from.Edges.FirstOrDefault(e => e.To == route[next]);
            // Reports arrival only on the final node and within 2 units of it.
            if (nearest == next &&
                Point.Distance(UnityPoints.P(player.transform.position), to.Position) < 2f)
            {
                return _text.NearDestination;
            }

            string passage = PassageInstruction(navigation, route[nearest], route[next], edge);
            if (passage != null)
            {
                return passage;
            }

            (int lookaheadIndex, float lookaheadDistance) = RouteInstructionLookahead.Measure(
                graph,
                route,
                nearest,
                UnityPoints.P(player.transform.position),
                navigation.IsGrapplePassage);
            string direction = DirectionInstruction(player, to.Position, lookaheadDistance);
            return navigation.RequiresGrapple
                ? _text.GrappleRequired + _text.Separator + direction : direction;
        }

        private string PassageInstruction(
            NavigationCoordinator navigation,
            int from,
            int to,
            NavEdge edge)
        {
            // A grapple passage takes priority over whatever kind the edge records.
            if (navigation.IsGrapplePassage(from, to))
            {
                return _text.GrappleInstruction;
            }

            // A null edge or a plain passage gives null, which tells Instruction to fall through
            // to a direction.
            return edge?.Kind switch
            {
                PassageKind.Jump => _text.JumpInstruction,
                PassageKind.Drop => _text.DropInstruction,
                _ => null
            };
        }

        private string FloorTitle(DungeonSession session, NavigationCoordinator navigation)
        {
            // A positive FloorDirection reads as up; zero or negative reads as down.
            string cue = navigation.FloorDirection > 0 ? _text.NavigateUp : _text.NavigateDown;
            // A negative destination floor shows only the up or down cue, with no floor label.
            return navigation.DestinationFloor >= 0
                ? cue + _text.Separator + _numbering.Label(
                    session.Floors,
                    navigation.DestinationFloor,
                    session.Area.Entrance?.y)
                : cue;
        }

        private string StatusInstruction(DungeonSession session, NavigationStatus status)
        {
            // While a partial-geometry scan is still running, the preparing message wins over any
            // status.
            if (session.HasPartialGeometry && session.Scanning)
            {
                return _text.PreparingRoute;
            }
            switch (status)
            {
                case NavigationStatus.OffGraph:
                    return _text.ApproachPassage;
                case NavigationStatus.ExplorationExhausted:
                    return _text.ExplorationExhausted;
                case NavigationStatus.FloorLimit:
                    return _text.NoAdjacentFloor;
                case NavigationStatus.NoRoute:
                    return _text.NoVerifiedRoute;
                default:
                    // An unlisted status shows the preparing text only while scanning, and is
                    // otherwise empty.
                    return session.Scanning ? _text.PreparingRoute : "";
            }
        }

        private string DirectionInstruction(Player player, Point destination, float distance)
        {
            Vector3 delta = UnityPoints.V(destination) - player.transform.position;
            // The angle is taken around the vertical axis between the player's facing and the
            // flattened offset to the target, in degrees. Positive means the target is to the
            // right.
            float angle = Vector3.SignedAngle(
                player.transform.forward,
                new Vector3(delta.x, 0f, delta.z),
                Vector3.up);
            // Within 25 degrees either side counts as straight and beyond 145 as turn around; for
            // example, -60 gives Left and 100 gives Right.
            string direction = Mathf.Abs(angle) < 25f
                ? _text.Straight
                : Mathf.Abs(angle) > 145f
                    ? _text.TurnAround
                    : (angle > 0f ? _text.Right : _text.Left);
            // A height difference over 0.5 adds the up or down marker. The distance uses one
            // decimal in the current culture, so 12.345 prints as "12.3 m".
            return direction +
                (delta.y > 0.5f
                    ? _text.UpIndicator
                    : delta.y < -0.5f ? _text.DownIndicator : "") +
                _text.Separator + distance.ToString("0.0") + " m";
        }
    }

    // Owns the overlay canvas and reconciles session state and rendered textures with 
    internal sealed class OverlayPresenter : System.IDisposable
    {
        private readonly GuideText _text;
        private readonly MapTextureRenderer _renderer;
        private readonly FloorNumbering _numbering;
        /// <summary>
        /// The root and the element fields below are rebuilt together by Bind; _boundMap and _czech
        /// record the Minimap instance and language flag they were built for.
        /// </summary>
        private RectTransform _root;
        private TMP_Text _title;
        private TMP_Text _footer;
        private RawImage _floor;
        private RawImage _markers;
        private Minimap _boundMap;
        private bool _czech;

        public OverlayPresenter(
            MapTextureRenderer renderer,
            FloorNumbering numbering,
            GuideText text)
        {
            _renderer = renderer;
            _numbering = numbering;
            _text = text;
        }

        /// <summary>
        /// Keeps the existing UI while the root is alive and the map and language are unchanged.
        /// Otherwise it destroys everything and rebuilds, because texts such as the legend hint are
        /// fixed at creation.
        /// </summary>
        private void Bind()
        {
            if (_root && _boundMap == Minimap.instance &&
                _czech == _text.IsCzech)
            {
                return;
            }
            // Dispose clears _root first; the frame must then be created before the map layers and
            // footer, which are parented to it.
            Dispose();
            GameUiStyle style = GameUiStyle.Read();
            _boundMap = Minimap.instance;
            _czech = _text.IsCzech;
            CreateFrame(style);
            CreateMapLayers();
            CreateFooter(style);
        }

        private void CreateFrame(GameUiStyle style)
        {
            // Anchored top-left on the map canvas at (20, -90), 470 by 553 units before
            // FitToCanvas scaling.
            _root = NativeUi.Rect("DungeonGuideOverlay", GameUiStyle.MapCanvas());
            _root.anchorMin = _root.anchorMax = _root.pivot = new Vector2(0f, 1f);
            _root.anchoredPosition = new Vector2(20f, -90f);
            _root.sizeDelta = new Vector2(470f, 553f);
            CanvasGroup group = _root.gameObject.AddComponent<CanvasGroup>();
            // Turning off raycast blocking for the whole group lets mouse input pass through the
            // overlay and all its children.
            group.blocksRaycasts = false;
            NativeUi.Panel(_root, style, false);
            _title = NativeUi.Label(_root, style, "", new Vector2(12f, -8f), new Vector2(446f, 30f), 17);
        }

        private void CreateFooter(GameUiStyle style)
        {
            // Footer at -495 and legend at -520 in the 553-tall frame, so the legend ends at 544,
            // just inside the bottom.
            _footer = NativeUi.Label(_root, style, "", new Vector2(12f, -495f), new Vector2(446f, 24f), 14);
            NativeUi.Label(_root, style, _text.LegendOverlayHint,
                new Vector2(12f, -520f), new Vector2(446f, 24f), 14);
        }

        /// <summary>
        /// Meant to be called every frame: it hides or shows the overlay, rebinds if needed,
        /// rescales it, and syncs the texts and the floor texture.
        /// </summary>
        public void Tick(DungeonSession session, MapViewState state)
        {
            // Hidden while the overlay is off, with no session or dungeon, while the full Minimap
            // is open, or when no Minimap exists. The root is only deactivated, so Bind can reuse
            // it.
            if (!state.Overlay || session == null || !state.Dungeon ||
                Minimap.IsOpen() || !Minimap.instance)
            {
                if (_root)
                {
                    _root.gameObject.SetActive(false);
                }
                return;
            }
            Bind();
            _root.gameObject.SetActive(true);
            FitToCanvas();
            RefreshLabels(session, state);
            // The floor image stays hidden until a scan exists and the renderer has a displayed
            // floor of 0 or more.
            bool visible = session.Scan != null && _renderer.DisplayedFloor >= 0;
            _floor.gameObject.SetActive(visible);
            if (visible)
            {
                _floor.texture = _renderer.Texture;
                // The floor and marker layers get the same uvRect, so the markers stay aligned
                // with the floor crop.
                _floor.uvRect = _markers.uvRect = _renderer.FitFloor(session, _renderer.DisplayedFloor);
            }
        }

        /// <summary>
        /// Destruction happens at frame end; clearing _boundMap makes the next Bind rebuild even if
        /// the same Minimap is still around.
        /// </summary>
        public void Dispose()
        {
            if (_root)
            {
                Object.Destroy(_root.gameObject);
            }
            _root = null;
            _boundMap = null;
        }

        private void CreateMapLayers()
        {
            // A 446-unit square below the title, from -45 down to -491, just above the footer at
            // -495.
            RectTransform map = NativeUi.Rect("FloorPlan", _root);
            map.anchorMin = map.anchorMax = map.pivot = new Vector2(0f, 1f);
            map.anchoredPosition = new Vector2(12f, -45f);
            map.sizeDelta = new Vector2(446f, 446f);
            _floor = map.gameObject.AddComponent<RawImage>();
            _floor.texture = _renderer.Texture;
            _floor.raycastTarget = false;
            // The marker image is a child stretched over the floor plan, so it draws on top at the
            // same size.
            RectTransform markers = NativeUi.Rect("Markers", map);
            markers.anchorMin = Vector2.zero;
            markers.anchorMax = Vector2.one;
            markers.sizeDelta = Vector2.zero;
            _markers = markers.gameObject.AddComponent<RawImage>();
            _markers.texture = _renderer.Markers;
            _markers.raycastTarget = false;
        }

        private void FitToCanvas()
        {
            RectTransform canvas = (RectTransform)_root.parent;
            // Shrinks only, never enlarges: scale = min(1, height/800, width/520). A 1280 by 720
            // canvas gives min(1, 0.9, 2.46) = 0.9.
            float scale = Mathf.Min(1f, Mathf.Min(canvas.rect.height / 800f, canvas.rect.width / 520f));
            _root.localScale = new Vector3(scale, scale, 1f);
        }

        private void RefreshLabels(DungeonSession session, MapViewState state)
        {
            // The floor label appears only once the rendered floor matches the selected floor;
            // until then the title reads as preparing.
            _title.text = _renderer.DisplayedFloor >= 0 &&
                _renderer.DisplayedFloor == state.SelectedFloor
                    ? _numbering.Label(
                        session.Floors,
                        _renderer.DisplayedFloor,
                        session.Area.Entrance?.y) +
                        (session.HasPartialGeometry ? _text.PreviewSuffix : "") + _text.Separator +
                        (state.RevealAll ? _text.FullDungeon : _text.Explored)
                    : _text.PreparingMap;
            _footer.text = _text.OverlayControls;
        }
    }

    // One floor thumbnail card with a clickable caption.
    internal sealed class OverviewFloorCard : System.IDisposable
    {
        private readonly RawImage _image;
        private readonly TMP_Text _caption;
        private readonly RectTransform _root;

        /// <summary>
        /// The button's root rect becomes the card root, and its size comes from the grid cell it
        /// sits in.
        /// </summary>
        public OverviewFloorCard(Transform parent, GameUiStyle style, System.Action select)
        {
            _caption = NativeUi.Button(parent, style, "", select);
            _root = (RectTransform)_caption.transform.parent;
            // Turns the caption from a full-button fill into a strip across the top. It hangs
            // CaptionInset below the top edge, is 6 units in from each side and CaptionHeight
            // tall.
            _caption.rectTransform.anchorMin = new Vector2(0f, 1f);
            _caption.rectTransform.anchorMax = Vector2.one;
            _caption.rectTransform.pivot = new Vector2(0.5f, 1f);
            _caption.rectTransform.anchoredPosition = new Vector2(0f, -OverviewStyle.CaptionInset);
            _caption.rectTransform.sizeDelta = new Vector2(-12f, OverviewStyle.CaptionHeight);

            RectTransform image = NativeUi.Rect("FloorThumbnail", _root);
            image.anchorMin = Vector2.zero;
            image.anchorMax = Vector2.one;
            // The thumbnail fills the card except CardInset on the left, right and bottom, and 34
            // units at the top for the caption.
            image.offsetMin = new Vector2(OverviewStyle.CardInset, OverviewStyle.CardInset);
            image.offsetMax = new Vector2(-OverviewStyle.CardInset, -34f);
            _image = image.gameObject.AddComponent<RawImage>();
            _image.raycastTarget = false;
        }

        public void Refresh(string caption, Texture texture, Rect viewport)
        {
            _caption.text = caption;
            _image.uvRect = viewport;
            _image.texture = texture;
            // Hides the image when there is no texture; the viewport crops the texture through
            // uvRect.
            _image.enabled = texture != null;
        }

        public void SetVisible(bool visible)
        {
            _root.gameObject.SetActive(visible);
        }

        public void SetOrder(int order)
        {
            // Moves the card only when its index differs, so an unchanged order leaves the
            // hierarchy untouched.
            if (_root.GetSiblingIndex() != order)
            {
                _root.SetSiblingIndex(order);
            }
        }

        public void Dispose()
        {
            if (_root)
            {
                // Deactivated first so the grid drops the card at once, because Destroy only takes
                // effect at frame end.
                _root.gameObject.SetActive(false);
                Object.Destroy(_root.gameObject);
            }
        }
    }

    // Full-dungeon board of floor cards, exposing floor selection events to the parent.
    internal sealed class OverviewGridView : System.IDisposable
    {
        private readonly RectTransform _root;
        private readonly GridLayoutGroup _grid;
        private readonly TMP_Text _hint;
        private readonly GuideText _text;
        private readonly FloorNumbering _numbering;
        private readonly GameUiStyle _style;
        private readonly System.Action<int> _select;
        /// <summary>
        /// Cards keyed by floor number; a card may exist but stay hidden.
        /// </summary>
        private readonly Dictionary<int, OverviewFloorCard> _cards =
            new Dictionary<int, OverviewFloorCard>();
        /// <summary>
        /// Last renderer revision reconciled; -1 marks that none has been seen yet.
        /// </summary>
        private int _revision = -1;

        public OverviewGridView(
            Transform parent,
            GameUiStyle style,
            GuideText text,
            FloorNumbering numbering,
            System.Action<int> select)
        {
            _text = text;
            _numbering = numbering;
            _style = style;
            _select = select;
            // The root stretches over the parent; its margins are set on every Refresh from the
            // toolbar height.
            _root = NativeUi.Rect("DungeonOverview", parent);
            _root.anchorMin = Vector2.zero;
            _root.anchorMax = Vector2.one;
            NativeUi.Panel(_root, style, true);
            _hint = NativeUi.Label(_root, style, text.OverviewHint, new Vector2(12f, -8f), Vector2.zero, 17);
            _hint.rectTransform.anchorMax = Vector2.one;
            _hint.rectTransform.anchorMin = new Vector2(0f, 1f);
            // The hint spans the top edge, 12 units in from each side and HintHeight tall.
            _hint.rectTransform.sizeDelta = new Vector2(-24f, OverviewStyle.HintHeight);
            _grid = CreateScrollGrid(_root);
            _root.gameObject.SetActive(false);
        }

        public void SetVisible(bool visible)
        {
            _root.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Runs in order: set margins, size the grid columns, prune or hide cards on a new
        /// revision, add at most one missing card, then caption and order the visible ones. Cards
        /// therefore appear one per call.
        /// </summary>
        public void Refresh(
            DungeonSession session,
            DungeonOverviewRenderer renderer,
            float toolbarHeight)
        {
            _root.offsetMin = new Vector2(OverviewStyle.OuterMargin, OverviewStyle.OuterMargin);
            _root.offsetMax = new Vector2(-OverviewStyle.OuterMargin, -toolbarHeight - OverviewStyle.ToolbarGap);
            LayoutGrid();
            ReconcileCards(renderer);
            AddNextCard(renderer);
            RefreshCards(session, renderer);
            // The hint text falls back to preparing while the renderer works, and to the no-floors
            // text once it has nothing.
            _hint.text = renderer.Floors.Count > 0
                ? _text.OverviewHint
                : renderer.Preparing ? _text.PreparingMap : _text.NoExploredFloors;
        }

        public void Dispose()
        {
            foreach (OverviewFloorCard card in _cards.Values)
            {
                card.Dispose();
            }
            _cards.Clear();
            if (_root)
            {
                Object.Destroy(_root.gameObject);
            }
        }

        private static GridLayoutGroup CreateScrollGrid(RectTransform parent)
        {
            RectTransform viewport = NativeUi.Rect("Viewport", parent);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            // Inset 12 units on the sides and bottom and GridTop from the top, leaving room for
            // the hint.
            viewport.offsetMin = new Vector2(12f, 12f);
            viewport.offsetMax = new Vector2(-12f, -OverviewStyle.GridTop);
            // The mask clips cards scrolled outside the viewport; scrolling is vertical only and
            // clamped at both ends.
            viewport.gameObject.AddComponent<RectMask2D>();
            ScrollRect scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.horizontal = false;
            scroll.scrollSensitivity = OverviewStyle.ScrollSpeed;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            // This image gives the background and, as a raycast target, lets the ScrollRect
            // receive wheel and drag input over the gaps between cards.
            viewport.gameObject.AddComponent<Image>().color = MapPalette.MapBackground;

            // Content is pinned to the top and stretched across the width. The fitter sets its
            // height from the grid's rows, so it grows downward.
            RectTransform content = NativeUi.Rect("Floors", viewport);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 1f);
            content.sizeDelta = Vector2.zero;
            scroll.content = content;
            GridLayoutGroup grid =
                content.gameObject.AddComponent<GridLayoutGroup>();
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.spacing = new Vector2(OverviewStyle.Gap, OverviewStyle.Gap);
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit =
                ContentSizeFitter.FitMode.PreferredSize;
            return grid;
        }

        private void LayoutGrid()
        {
            // Subtracts the viewport's 12-unit side insets; both width and columns have a floor so
            // an unlaid-out root still gives one valid cell.
            float width = Mathf.Max(1f, _root.rect.width - 24f);
            // Columns are as many as fit at MinimumCardWidth with gaps. For width 1000, gap 10 and
            // minimum 240, (1010)/(250) = 4.04, so 4 columns.
            int columns = Mathf.Max(1, Mathf.FloorToInt((width + OverviewStyle.Gap) / (OverviewStyle.MinimumCardWidth + OverviewStyle.Gap)));
            // Cell width then fills the row exactly: with the same numbers, (1000 - 3 × 10) / 4 =
            // 242.5; the height adds CaptionHeight for the caption.
            float cell = Mathf.Max(1f, (width - (columns - 1) * OverviewStyle.Gap) / columns);
            _grid.constraintCount = columns;
            _grid.cellSize = new Vector2(cell, cell + OverviewStyle.CaptionHeight);
        }

        private void ReconcileCards(DungeonOverviewRenderer renderer)
        {
            // Pruning and visibility only change when the renderer's revision changes.
            if (_revision == renderer.Revision)
            {
                return;
            }
            _revision = renderer.Revision;
            // Cards for floors missing from AllFloors are destroyed; those in AllFloors but not in
            // Floors stay but are hidden.
            RemoveObsoleteCards(new HashSet<int>(renderer.AllFloors
                .Select(floor => floor.Floor)));
            SetCardVisibility(new HashSet<int>(renderer.Floors
                .Select(floor => floor.Floor)));
        }

        private void RemoveObsoleteCards(
            HashSet<int> available)
        {
            // ToArray takes a snapshot of the keys, so removing entries does not disturb the
            // enumeration.
            foreach (int floor in _cards.Keys.Where(floor => !available.Contains(floor)).ToArray())
            {
                _cards[floor].Dispose();
                _cards.Remove(floor);
            }
        }

        private void SetCardVisibility(HashSet<int> visible)
        {
            foreach (KeyValuePair<int, OverviewFloorCard> pair in _cards)
            {
                pair.Value.SetVisible(visible.Contains(pair.Key));
            }
        }

        private void AddNextCard(DungeonOverviewRenderer renderer)
        {
            // Prefers creating a missing visible floor's card. Only when every floor in Floors has
            // a card does it prebuild one hidden card from AllFloors.
            if (!TryAddCard(renderer.Floors, true))
            {
                TryAddCard(renderer.AllFloors, false);
            }
        }

        private bool TryAddCard(
            IReadOnlyList<OverviewFloor> floors,
            bool visible)
        {
            foreach (OverviewFloor floor in floors)
            {
                if (_cards.ContainsKey(floor.Floor))
                {
                    continue;
                }
                // A local copy, so each card's click lambda captures its own floor number.
                int selected = floor.Floor;
                var card = new OverviewFloorCard(_grid.transform, _style, () => _select(selected));
                card.SetVisible(visible);
                _cards.Add(selected, card);
                // Returns after the first card is created, which limits creation to one card per
                // call.
                return true;
            }
            return false;
        }

        private void RefreshCards(DungeonSession session, DungeonOverviewRenderer renderer)
        {
            int order = 0;
            // Sibling order follows the order of Floors. The counter only advances for existing
            // cards, so visible cards get indices 0, 1, 2… and hidden ones end up after them.
            foreach (OverviewFloor floor in renderer.Floors)
            {
                if (!_cards.TryGetValue(floor.Floor, out OverviewFloorCard card))
                {
                    continue;
                }
                card.Refresh(
                    _numbering.Label(session.Floors, floor.Floor, session.Area.Entrance?.y),
                    renderer.Texture(floor.Floor),
                    renderer.Viewport(floor.Floor));
                card.SetOrder(order++);
            }
        }
    }
}
