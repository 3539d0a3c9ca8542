/*
 * Turns clicks on a map image into actions on waypoints and chests. Click first checks that the
 * renderer's published raster belongs to the session's current scan. It then places a waypoint if
 * Alt is held, otherwise picks the nearest waypoint, and otherwise falls back to the nearest
 * chest. Delete removes the nearest waypoint under the same check. Both paths turn the mouse into
 * map UV through the layer and compare it with renderer.UV of each record, so only positions on
 * the displayed floor that the renderer reports visible can be hit.
 */
using System;
using System.Linq;
using UnityEngine;

namespace DungeonGuide
{
    internal sealed class MapTargetSelector
    {
        /// <summary>
        /// Receives the chest chosen by SelectChest; the owner decides what selecting means.
        /// </summary>
        private readonly Action<ChestRecord> _selectChest;
        private readonly WaypointActions _waypoints;

        public MapTargetSelector(Action<ChestRecord> selectChest, WaypointActions waypoints)
        {
            _selectChest = selectChest;
            _waypoints = waypoints;
        }

        public void Click(NativeMapLayer layer, DungeonSession session, MapViewState state,
            MapTextureRenderer renderer, Vector2 mouse, float width)
        {
            // Without a current snapshot, renderer.UV would measure against a stale graph or no
            // floor, so the click is dropped.
            if (!CurrentSnapshot(session, renderer))
            {
                return;
            }

            var uv = layer.MouseUV(mouse);
            // Alt is checked before any hit test, so Alt-clicking on an existing waypoint places a
            // new one instead of selecting it.
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                Place(session, state, renderer, uv);
                return;
            }

            // Waypoints win over chests; a chest under a waypoint can only be picked when no
            // waypoint is in range.
            var nearest = NearestWaypoint(session, renderer, uv, width);
            if (nearest != null)
            {
                SelectWaypoint(session, nearest);
                return;
            }

            SelectChest(session, state, renderer, uv, width);
        }

        private void Place(DungeonSession session, MapViewState state, MapTextureRenderer renderer, Vector2 uv)
        {
            // Resolve maps the UV back to a node of the published raster, given exploration and
            // reveal-all; a null node means nothing is created.
            var node = WaypointMapPolicy.Resolve(renderer.Published, uv.x, uv.y,
                session.Exploration, state.RevealAll);
            if (node != null)
            {
                _waypoints.Create(session, node.Position);
            }
        }

        private void SelectWaypoint(DungeonSession session, WaypointRecord record)
        {
            // Shift turns the click into a rename of the hit waypoint.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                _waypoints.Rename(session, record);
            }
            else
            {
                _waypoints.Select(session, record);
            }
        }

        public void Delete(NativeMapLayer layer, DungeonSession session, MapTextureRenderer renderer,
            Vector2 mouse, float width)
        {
            if (!CurrentSnapshot(session, renderer))
            {
                return;
            }

            var nearest = NearestWaypoint(session, renderer, layer.MouseUV(mouse), width);
            if (nearest != null)
            {
                _waypoints.Remove(session, nearest);
            }
        }

        /// <summary>
        /// Requires the published raster's graph to match the session's scan graph and a displayed
        /// floor, since DisplayedFloor is -1 while nothing is published.
        /// </summary>
        private static bool CurrentSnapshot(DungeonSession session, MapTextureRenderer renderer) =>
            renderer.Published != null && renderer.Published.Graph == session.Scan?.Graph
                                       && renderer.DisplayedFloor >= 0;

        /// <summary>
        /// The hit radius is 2.5% of the viewport width in UV units: at full width 1 it is 0.025,
        /// about 19 texels of the 768 texture; at zoom width 0.12 it is 0.003, so the on-screen
        /// radius stays about the same. Sorting first makes FirstOrDefault return the closest
        /// waypoint inside the radius, or null.
        /// </summary>
        private static WaypointRecord NearestWaypoint(DungeonSession session, MapTextureRenderer renderer,
            Vector2 uv, float width) =>
            session.Data.waypoints
                .Where(w => FloorDetector.Nearest(session.Floors, w.position.y) == renderer.DisplayedFloor
                            && renderer.IsVisible(w.position))
                .OrderBy(w => Vector2.Distance(renderer.UV(w.position), uv))
                .FirstOrDefault(w => Vector2.Distance(renderer.UV(w.position), uv) < width * 0.025f);

        private void SelectChest(DungeonSession session, MapViewState state, MapTextureRenderer renderer,
            Vector2 uv, float width)
        {
            // Done chests never count; undiscovered ones count only under reveal-all or when
            // marked collect.
            var nearest = session.Data.chests
                .Where(c => !c.done
                            && (state.RevealAll || c.discovered || c.collect)
                            && FloorDetector.Nearest(session.Floors, c.position.y) == renderer.DisplayedFloor
                            && renderer.IsVisible(c.position))
                .OrderBy(c => Vector2.Distance(renderer.UV(c.position), uv))
                .FirstOrDefault();
            // Same 2.5%-of-width radius as for waypoints, applied after picking the closest
            // candidate.
            if (nearest != null && Vector2.Distance(renderer.UV(nearest.position), uv) < width * 0.025f)
            {
                _selectChest(nearest);
            }
        }
    }
}
