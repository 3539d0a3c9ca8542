/*
 * Draws one floor's route, stair landings, unverified passages, chests, waypoints, entrance and
 * player into a Size×Size Color32 buffer, then copies only the changed rectangle into the texture.
 * Render stores the per-frame state (fog, reveal flag, span, centre), adds last frame's drawn
 * pixels to the dirty bounds, clears them, and then draws in a fixed order, so later markers
 * overwrite earlier ones and the player comes last. Every write goes through Set. Set clips to the
 * texture, hides pixels under fully opaque fog unless revealing or drawing the player, records
 * newly drawn pixels and grows the bounds. UploadChanges then sends that rectangle in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DungeonGuide
{
    // One 768 px texture on the map page; UV = position relative to map centre / span + ½.
    internal sealed class MapMarkerRenderer : IDisposable
    {
        private const int Size = 768;
        private const int RouteRadius = 2;
        private const int RouteOutlineRadius = 3;
        private const int AnchorRadius = 7;

        /// <summary>
        /// Indices of pixels that were transparent before a write this frame; the next Render or
        /// Clear erases them and includes them in the upload bounds. An index is added only when
        /// the pixel was still transparent, so overwriting a drawn pixel does not add it again.
        /// </summary>
        private readonly List<int> _touched = new List<int>();
        /// <summary>
        /// Row-major, with index = y * Size + x; alpha 0 means nothing is drawn there.
        /// </summary>
        private readonly Color32[] _pixels = new Color32[Size * Size];
        private readonly PlayerMarkerRenderer _player;
        private readonly StairMarkerRenderer _stairs;
        /// <summary>
        /// The player and stair renderers get Set and StrokePixel, so their writes go through the
        /// same clipping, fog test and dirty tracking.
        /// </summary>
        public MapMarkerRenderer() { _player = new PlayerMarkerRenderer(Set); _stairs = new StairMarkerRenderer(StrokePixel); }

        private Vector3 _center;
        private FloorFogMask _fog;
        private bool _reveal;
        private bool _playerMarker;
        /// <summary>
        /// Dirty bounds in pixels; left = bottom = Size and right = top = -1 mean an empty box.
        /// </summary>
        private int _left;
        private int _right;
        private int _bottom;
        private int _top;
        private Color32[] _upload;

        public Texture2D Texture { get; } = MapTexture.Create(
            "DungeonGuide.MapMarkers", Size, FilterMode.Bilinear, MapPalette.Player);

        /// <summary>
        /// World width covered by the texture, copied from the raster on each Render.
        /// </summary>
        public float Span { get; private set; }

        // Texture-local UV.
        public Vector2 UV(Point p)
        {
            // Example: centre x = 10 and Span 40 put x = 30 at u = 20 / 40 + 0.5 = 1.0, the right
            // edge, and x = -10 at 0. Multiplying by Size gives 768, which Set clips.
            return new Vector2((p.x - _center.x) / Span + 0.5f,
                (p.z - _center.z) / Span + 0.5f);
        }

        public void Render(DungeonSession session, MapViewState view, NavigationCoordinator navigator,
            Player player, FloorPlanRaster raster, FloorFogMask fog, bool reveal)
        {
            _fog = fog;
            _reveal = reveal;
            _playerMarker = false;
            Span = raster.Span;
            _center = UnityPoints.V(raster.Center);
            // Empty bounds, so UploadChanges does nothing if no pixel is drawn or cleared.
            _left = _bottom = Size;
            _right = _top = -1;
            // Include the stale pixels in the upload bounds so they get cleared.
            foreach (int index in _touched)
                IncludePixel(index % Size, index / Size);
            // Runs after the old indices are added to the bounds, so the erased pixels go out as
            // transparent in this frame's upload.
            ClearPixels();
            int floor = raster.Floor;
            // Draw order sets overlap priority: route under features, chests, waypoints and
            // entrance, with the player on top.
            DrawRoute(session, navigator, floor, reveal);
            DrawFeatures(session, floor, reveal, raster);
            DrawChests(session, floor, reveal);
            DrawWaypoints(session, navigator, floor);
            DrawEntrance(session, floor, reveal);
            DrawPlayer(view, player, floor);
            UploadChanges();
        }

        private void Square(Point p, int r, Color32 c)
        {
            Vector2 uv = UV(p);
            int x = (int)(uv.x * Size);
            int y = (int)(uv.y * Size);
            for (int dx = -r; dx <= r; dx++)
                for (int dy = -r; dy <= r; dy++)
                    Set(x + dx, y + dy, c);
        }

        private void Segment(Point a, Point b, Color32 c, int radius)
        {
            Vector2 pa = UV(a) * Size;
            Vector2 pb = UV(b) * Size;
            // One stamp per pixel of length, at least one. Example: (0,0) to (3,4) has length 5,
            // so steps 0..5 place six discs about a pixel apart.
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(pa, pb)));
            for (int step = 0; step <= steps; step++)
            {
                Vector2 point = Vector2.Lerp(pa, pb, step / (float)steps);
                StrokePixel((int)point.x, (int)point.y, radius, c);
            }
        }

        private void StrokePixel(int x, int y, int radius, Color32 color)
        {
            // Fills a disc where dx² + dy² ≤ r². Radius 0 is one pixel and radius 2 is 13 pixels.
            for (int dx = -radius; dx <= radius; dx++)
                for (int dy = -radius; dy <= radius; dy++)
                    if (dx * dx + dy * dy <= radius * radius)
                        Set(x + dx, y + dy, color);
        }

        private void DrawGrappleAnchor(Point anchor)
        {
            Vector2 uv = UV(anchor) * Size;
            // Rounds rather than truncates, so the cross centres on the nearest pixel.
            int x = Mathf.RoundToInt(uv.x);
            int y = Mathf.RoundToInt(uv.y);
            // The wide dark cross is drawn first and the one-pixel orange cross over it, leaving a
            // border.
            AnchorCross(x, y, RouteRadius, MapPalette.RouteOutline);
            AnchorCross(x, y, 0, MapPalette.GrappleRoute);
        }

        private void AnchorCross(int x, int y, int radius, Color32 color)
        {
            // Each arm reaches AnchorRadius pixels each side, 15 stamps per arm.
            for (int d = -AnchorRadius; d <= AnchorRadius; d++)
            {
                StrokePixel(x + d, y, radius, color);
                StrokePixel(x, y + d, radius, color);
            }
        }

        private void Chevron(int x, int y, bool up, Color32 c)
        {
            // Nine-pixel V. When up is true the middle sits 4 px above the ends, so the chevron
            // points toward the higher floor.
            for (int d = -4; d <= 4; d++)
                Set(x + d, y + (up ? 1 : -1) * (4 - Math.Abs(d)), c);
        }

        private void Set(int x, int y, Color32 c)
        {
            if (x < 0 || x >= Size || y < 0 || y >= Size) return;
            int index = y * Size + x;
            // Fog uses the same pixel indexing. Fully opaque fog (255) hides the pixel unless
            // reveal or the player marker is active.
            if (!_playerMarker && !_reveal && _fog.Opacity[index] == 255) return;
            if (_pixels[index].a == 0)
                _touched.Add(index);
            _pixels[index] = c;
            IncludePixel(x, y);
        }

        private void IncludePixel(int x, int y)
        {
            _left = Mathf.Min(_left, x);
            _right = Mathf.Max(_right, x);
            _bottom = Mathf.Min(_bottom, y);
            _top = Mathf.Max(_top, y);
        }

        // Most frames change only the player or a route; upload only that bounding box.
        private void UploadChanges()
        {
            // Nothing drawn or cleared this frame.
            if (_right < _left || _top < _bottom) return;
            int width = _right - _left + 1;
            int height = _top - _bottom + 1;
            // The buffer is reused while the box keeps the same pixel count.
            if (_upload == null || _upload.Length != width * height)
                _upload = new Color32[width * height];
            for (int row = 0; row < height; row++)
                Array.Copy(_pixels, (_bottom + row) * Size + _left, _upload, row * width, width);
            Texture.SetPixels32(_left, _bottom, width, height, _upload);
            Texture.Apply(false);
        }

        private void ClearPixels()
        {
            foreach (int index in _touched)
                _pixels[index] = new Color32();
            _touched.Clear();
        }

        /// <summary>
        /// Erases everything drawn by the last Render and uploads those pixels as transparent.
        /// </summary>
        public void Clear()
        {
            _left = _bottom = Size;
            _right = _top = -1;
            foreach (int index in _touched)
                IncludePixel(index % Size, index / Size);
            ClearPixels();
            UploadChanges();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Texture);
        }

        private void DrawRoute(DungeonSession session, NavigationCoordinator navigator, int floor, bool reveal)
        {
            NavGraph graph = session.Scan.Graph;
            // Route holds node ids; starting at 1 pairs each node with its predecessor, so a route
            // of zero or one node draws nothing.
            for (int step = 1; step < navigator.Route.Count; step++)
            {
                NavNode previous = graph.Nodes[navigator.Route[step - 1]];
                NavNode current = graph.Nodes[navigator.Route[step]];
                bool grapple = navigator.IsGrapplePassage(navigator.Route[step - 1], navigator.Route[step]);
                // Grapple passages may bridge one floor; other routed edges stay on the floor.
                bool visible = grapple
                    ? previous.Floor == floor || current.Floor == floor
                    : previous.Floor == floor && current.Floor == floor;
                if (!visible) continue;
                // Without reveal, both ends must be explored.
                if (!reveal && (!session.Exploration.Has(previous) || !session.Exploration.Has(current))) continue;
                // The radius-3 outline under the radius-2 line leaves a one-pixel dark edge.
                Segment(previous.Position, current.Position, MapPalette.RouteOutline, RouteOutlineRadius);
                Segment(previous.Position, current.Position,
                    grapple ? MapPalette.GrappleRoute : MapPalette.Route, RouteRadius);
                if (grapple)
                    DrawGrappleAnchor(UnityPoints.P(navigator.GrappleAnchor));
            }
        }

        private void DrawFeatures(DungeonSession session, int floor, bool reveal,
            FloorPlanRaster raster)
        {
            DrawStairs(session, reveal, raster);
            DrawUnverifiedPassages(session, floor, reveal, raster);
        }

        private void DrawUnverifiedPassages(DungeonSession session, int floor, bool reveal,
            FloorPlanRaster raster)
        {
            NavGraph graph = session.Scan.Graph;
            foreach (int id in raster.Features)
            {
                NavNode node = graph.Nodes[id];
                if (node.Floor != floor) continue;
                if (!reveal && !session.Exploration.Has(node)) continue;
                // A node is marked if any of its drop, wall or grapple edges is not yet verified.
                bool unverified = node.Edges.Any(e =>
                    !e.Verified && (e.Kind == PassageKind.OneWayDrop
                        || e.Kind == PassageKind.Wall || e.Kind == PassageKind.Grapple));
                if (unverified)
                    Square(node.Position, 2, MapPalette.UnverifiedPassage);
            }
        }

        private void DrawStairs(DungeonSession session, bool reveal, FloorPlanRaster raster)
        {
            foreach (StairMarkerGroup group in raster.StairGroups)
            {
                (int lower, int upper) = StairMarkerSelection.Select(
                    session.Scan.Graph, group, session.Exploration, reveal);
                // Select returns a negative id for a missing landing, which StairPixel turns into
                // null.
                _stairs.DrawLandings(StairPixel(session.Scan.Graph, lower),
                    StairPixel(session.Scan.Graph, upper));
            }
        }

        private Vector2? StairPixel(NavGraph graph, int id)
        {
            return id >= 0 ? (Vector2?)(UV(graph.Nodes[id].Position) * Size) : null;
        }

        // Collection chests show even before they are discovered.
        private void DrawChests(DungeonSession session, int floor, bool reveal)
        {
            foreach (ChestRecord chest in session.Data.chests)
            {
                if (chest.done) continue;
                // Finished chests never show. Without reveal, only discovered or collection chests
                // show.
                if (!reveal && !chest.discovered && !chest.collect) continue;
                int chestFloor = FloorDetector.Nearest(session.Floors, chest.position.y);
                if (chestFloor == floor)
                    Square(chest.position, 5,
                        chest.collect ? MapPalette.CollectionChest : MapPalette.KnownChest);
                else if (chest.collect)
                {
                    Vector2 uv = UV(chest.position);
                    Chevron((int)(uv.x * Size), (int)(uv.y * Size),
                        chestFloor > floor, MapPalette.CollectionChest);
                }
            }
        }

        private void DrawWaypoints(DungeonSession session, NavigationCoordinator navigator, int floor)
        {
            foreach (WaypointRecord waypoint in session.Data.waypoints)
            {
                if (FloorDetector.Nearest(session.Floors, waypoint.position.y) != floor)
                    continue;
                DrawWaypoint(waypoint.position, ReferenceEquals(navigator.Waypoint, waypoint));
            }
        }

        private void DrawWaypoint(Point position, bool selected)
        {
            Vector2 uv = UV(position) * Size;
            // Diamond of Manhattan radius 7. Rings 6 and 7 use the background colour as a border;
            // when selected, the centre within 2 is white.
            for (int dx = -7; dx <= 7; dx++)
                for (int dy = -7; dy <= 7; dy++)
                {
                    int distance = Math.Abs(dx) + Math.Abs(dy);
                    if (distance > 7) continue;
                    Color32 color = distance >= 6 ? MapPalette.TextureBackground
                        : MapPalette.Waypoint;
                    Set((int)uv.x + dx, (int)uv.y + dy,
                        selected && distance <= 2 ? MapPalette.Player : color);
                }
        }

        private void DrawEntrance(DungeonSession session, int floor, bool reveal)
        {
            // A known entrance wins over the recorded start point.
            Point exit = session.Area.Entrance ?? session.Data.start;
            if (FloorDetector.Nearest(session.Floors, exit.y) != floor) return;
            if (session.Area.Entrance.HasValue)
            {
                DrawKnownEntrance(exit);
                return;
            }
            NavGraph graph = session.Scan.Graph;
            int near = graph.Nearest(exit, 3f);
            // The start point appears only with reveal or when its nearest nav node within 3 units
            // is explored.
            if (reveal || (near >= 0 && session.Exploration.Has(graph.Nodes[near])))
                Square(exit, 6, MapPalette.Entrance);
        }

        private void DrawKnownEntrance(Point exit)
        {
            bool wasReveal = _reveal;
            // Temporarily forces reveal so a known entrance ignores fog; finally restores the flag
            // even if drawing throws.
            _reveal = true;
            try { Square(exit, 6, MapPalette.Entrance); }
            finally { _reveal = wasReveal; }
        }

        private void DrawPlayer(MapViewState view, Player player, int floor)
        {
            if (view.CurrentFloor != floor) return;
            // Stays true until the next Render, so the player arrow is drawn through fog.
            _playerMarker = true;
            Vector2 uv = UV(UnityPoints.P(player.transform.position));
            _player.Draw((int)(uv.x * Size), (int)(uv.y * Size), player.transform.eulerAngles.y);
        }
    }
}
