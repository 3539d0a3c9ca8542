/*
 * Reads chest state for the guide. ChestSelector gathers the open-panel container and the hovered
 * container, with range and visibility flags, and lets ChestTargetPolicy choose between them or
 * neither. ChestSnapshotReader turns a container into a ChestSnapshot with a network-based
 * identity, a floor-level position and a short contents summary.
 */
using BepInEx.Configuration;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonGuide
{
    internal sealed class ChestSelector
    {
        private readonly ChestTargetPolicy _policy;
        /// <summary>
        /// Private InventoryGui fields read by reflection. Either lookup may be null, which leaves
        /// open or panel null.
        /// </summary>
        private readonly FieldInfo _currentContainer = typeof(InventoryGui).GetField("m_currentContainer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private readonly FieldInfo _containerPanel = typeof(InventoryGui).GetField("m_container", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        public ChestSelector(ChestTargetPolicy policy) { _policy = policy; }
        public Container Select(Player player)
        {
            var inventory = InventoryGui.instance;
            var open = inventory ? _currentContainer?.GetValue(inventory) as Container : null;
            var panel = inventory ? _containerPanel?.GetValue(inventory) as Component : null;
            var hoverObject = player.GetHoverObject();
            var hovered = hoverObject ? hoverObject.GetComponentInParent<Container>() : null;
            // The panel counts as open only when the inventory GUI is visible, its container panel
            // is active and a current container is set.
            bool panelOpen = inventory && InventoryGui.IsVisible() && panel && panel.gameObject.activeInHierarchy && open;
            // The policy gets four flags: panel open, open chest in range, hovered chest with
            // hover text, and hovered chest in range. Its choice maps to the open container, the
            // hovered one, or null.
            var kind = _policy.Select(panelOpen, open && InRange(open, player),
                hovered && !string.IsNullOrEmpty(hovered.GetHoverText()), hovered && InRange(hovered, player));
            return kind == ChestTargetKind.OpenPanel ? open : kind == ChestTargetKind.Hover ? hovered : null;
        }
        /// <summary>
        /// Measures from a point one unit above the player's position to the nearest point on any
        /// enabled solid collider, against interact distance plus 0.5. Chests without such
        /// colliders fall back to the distance between transforms.
        /// </summary>
        private bool InRange(Container chest, Player player)
        {
            var colliders = chest.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();
            float range = player.m_maxInteractDistance + .5f;
            if (colliders.Length == 0) return Vector3.Distance(player.transform.position, chest.transform.position) < range;
            return colliders.Any(c => Vector3.Distance(c.ClosestPoint(player.transform.position + Vector3.up),
                player.transform.position + Vector3.up) < range);
        }
    }
    internal sealed class ChestSnapshotReader
    {
        public ChestSnapshot Read(Container chest, bool discovered)
        {
            var position = chest.transform.position; var floor = FloorPosition(chest, position);
            // The position-based id doubles as the identity fallback and is stored as LegacyId.
            var legacy = UnityPoints.PositionId(position);
            return new ChestSnapshot { Id = Identity(chest, legacy), LegacyId = legacy,
                Position = UnityPoints.P(floor), Contents = Contents(chest), Discovered = discovered };
        }
        private static Vector3 FloorPosition(Container chest, Vector3 transformPosition)
        {
            var position = transformPosition;
            // The transform pivot can sit above a chest's floor contact; use the
            // base of the first solid collider when one exists.
            var solid = chest.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled && !c.isTrigger);
            if (solid) position = new Vector3(solid.bounds.center.x, solid.bounds.min.y, solid.bounds.center.z);
            return position;
        }
        /// <summary>
        /// Uses the ZDO uid with a zdo_ prefix when the chest has a network object with a real id;
        /// otherwise returns the position-based id.
        /// </summary>
        private static string Identity(Container chest, string legacy)
        {
            var view = chest.GetComponent<ZNetView>(); var zdo = view ? view.GetZDO() : null;
            return zdo == null || zdo.m_uid.Equals(ZDOID.None) ? legacy : "zdo_" + zdo.m_uid;
        }
        /// <summary>
        /// Lists up to the first five stacks as the count, a multiplication sign and the name,
        /// localized when localization is available. Returns null without an inventory and an empty
        /// string for an empty one.
        /// </summary>
        private static string Contents(Container chest)
        {
            string contents = null; var inventory = chest.GetInventory();
            if (inventory != null)
                contents = string.Join(", ", inventory.GetAllItems().Take(5).Select(i => i.m_stack + "× " + (Localization.instance != null ? Localization.instance.Localize(i.m_shared.m_name) : i.m_shared.m_name)));
            return contents;
        }
    }
}
