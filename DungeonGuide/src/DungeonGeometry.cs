/*
 * Sorts in-dungeon world changes and links cached navigation geometry to a session. A destroyed
 * object counts as a passage-permission change when it is a registered breakable passage that
 * holds up no scanned graph node; any other destruction counts as a geometry change. Doors are
 * watched until their solid colliders stop moving, and a geometry change is raised only when a
 * floor-like collider moved, appeared or vanished. The passage verifiers decide whether blocking
 * colliders belong to one door the player can open, or to one breakable object the player's gear
 * can damage. CachedGeometryBinding snapshots a session's graph for the cache and rebuilds the
 * column and traversal indexes needed to restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DungeonGuide
{
    /// <summary>
    /// Sends each destruction event to one of two callbacks supplied by the owner.
    /// </summary>
    internal sealed class DestructionRecorder
    {
        /// <summary>
        /// Invoked on every Observe call, so the recorder sees the current session, which may be
        /// null.
        /// </summary>
        private readonly Func<DungeonSession> _session;
        private readonly Action _geometryChanged;
        private readonly Action _permissionsChanged;

        public DestructionRecorder(Func<DungeonSession> session, Action geometryChanged, Action permissionsChanged)
        {
            _session = session;
            _geometryChanged = geometryChanged;
            _permissionsChanged = permissionsChanged;
        }

        /// <summary>
        /// Ignores events with no session, destroyed targets, targets outside the dungeon area
        /// bounds, and anything inside a container or character. A breakable that holds up no
        /// scanned node only changes passage permissions; everything else invalidates geometry.
        /// </summary>
        public void Observe(Destructible target)
        {
            var s = _session();
            if (s == null || !target || !s.Area.Bounds.Contains(target.transform.position) ||
                target.GetComponentInParent<Container>() || target.GetComponentInParent<Character>()) return;
            if (IsPassageOnly(s.Scan, target)) { _permissionsChanged(); return; }
            _geometryChanged();
        }
        /// <summary>
        /// Passage-only means the prefab is a registered breakable passage, is not a built piece,
        /// and none of its enabled solid colliders holds up a graph node. A target with no such
        /// colliders counts as passage-only.
        /// </summary>
        private static bool IsPassageOnly(ScanResult scan, Destructible target)
        {
            // Instantiated objects carry a "(Clone)" suffix; stripping it gives the prefab name
            // that is compared against the scan's breakable set.
            var prefab = target.gameObject.name.Replace("(Clone)", "").Trim();
            if (scan == null || !scan.SpecialPassages.BreakablePrefabs.Contains(prefab) ||
                target.GetComponentInParent<Piece>()) return false;
            foreach (var collider in target.GetComponentsInChildren<Collider>()
                         .Where(v => v.enabled && !v.isTrigger))
                if (SupportsSamples(scan, collider.bounds)) return false;
            return true;
        }
        /// <summary>
        /// Tests whether any graph node lies inside the padded collider bounds, looking only at
        /// grid columns the bounds overlap.
        /// </summary>
        private static bool SupportsSamples(ScanResult scan, Bounds bounds)
        {
            // Expand grows the size, so the box gains 0.025 on each horizontal side and 0.25 above
            // and below, letting nodes resting slightly off the surface still count.
            bounds.Expand(new Vector3(.05f, .5f, .05f));
            // Floor and ceiling overshoot the column range, which covers nodes whose column key
            // was rounded. Example: spacing 0.5 with x from 1.1 to 2.3 gives minX 2 and maxX 5,
            // which is four columns.
            int minX = Mathf.FloorToInt(bounds.min.x / scan.Spacing), maxX = Mathf.CeilToInt(bounds.max.x / scan.Spacing);
            int minZ = Mathf.FloorToInt(bounds.min.z / scan.Spacing), maxZ = Mathf.CeilToInt(bounds.max.z / scan.Spacing);
            // Footprints over 1024 columns are not searched and count as supporting, which sends
            // the caller down the geometry-change path.
            if ((long)(maxX - minX + 1) * (maxZ - minZ + 1) > 1024) return true;
            for (int x = minX; x <= maxX; x++)
                for (int z = minZ; z <= maxZ; z++)
                {
                    // A column missing from the index holds no nodes.
                    if (!scan.Columns.TryGetValue((x, z), out var indices)) continue;
                    if (indices.Any(i => bounds.Contains(UnityPoints.V(scan.Graph.Nodes[i].Position)))) return true;
                }
            return false;
        }
    }
    /// <summary>
    /// Holds one pending observation per door. When polled by Tick, it raises a single geometry
    /// change if any settled observation reports a floor change.
    /// </summary>
    internal sealed class DoorGeometryMonitor
    {
        private readonly Action _geometryChanged;
        private readonly List<DoorGeometryObservation> _pending = new List<DoorGeometryObservation>();
        private float _nextCheck;

        public DoorGeometryMonitor(Action geometryChanged)
        {
            _geometryChanged = geometryChanged;
        }
        /// <summary>
        /// A repeated event for a door that is already pending restarts its stability timer instead
        /// of adding a second observation, so the baseline stays the geometry from the first event.
        /// </summary>
        public void Observe(Door door, float now)
        {
            foreach (var observation in _pending)
                if (observation.Door == door) { observation.Restart(now); return; }
            _pending.Add(new DoorGeometryObservation(door, now));
        }
        public void Tick(float now)
        {
            // Checks run at most once every 0.1 seconds of the supplied clock.
            if (_pending.Count == 0 || now < _nextCheck) return;
            _nextCheck = now + .1f;
            if (CompleteSettled(now)) _geometryChanged();
        }
        private bool CompleteSettled(float now)
        {
            var floorChanged = false;
            // Iterates backwards so RemoveAt skips no entries. Destroyed doors are dropped without
            // counting; settled doors add their floor result and are dropped; the rest stay
            // pending.
            for (int i = _pending.Count - 1; i >= 0; i--)
            {
                var observation = _pending[i];
                if (!observation.Door) _pending.RemoveAt(i);
                else if (observation.Settled(now))
                {
                    floorChanged |= observation.FloorChanged;
                    _pending.RemoveAt(i);
                }
            }
            return floorChanged;
        }
        /// <summary>
        /// Clearing _nextCheck lets the next Tick check at once.
        /// </summary>
        public void Reset()
        {
            _pending.Clear();
            _nextCheck = 0f;
        }
    }
    /// <summary>
    /// _before keeps the geometry from the first event while _latest follows the most recent
    /// differing snapshot; FloorChanged compares the two.
    /// </summary>
    internal sealed class DoorGeometryObservation
    {
        private readonly Door _door;
        private readonly DoorGeometrySnapshot _before;
        private DoorGeometrySnapshot _latest;
        private readonly Animator _animator;
        private float _stableSince;

        public DoorGeometryObservation(Door door, float now)
        {
            _door = door;
            _before = _latest = new DoorGeometrySnapshot(door);
            _animator = door.GetComponentInChildren<Animator>();
            _stableSince = now;
        }

        public Door Door => _door;
        public bool FloorChanged => _before.ChangesFloor(_latest);
        public void Restart(float now) => _stableSince = now;
        /// <summary>
        /// Each call takes a fresh snapshot, and any difference from _latest restarts the 0.5
        /// second window. Example: colliders last changed at 3.0 and polled at 3.4 give 0.4, not
        /// settled; at 3.5 the door settles if its animator is idle.
        /// </summary>
        public bool Settled(float now)
        {
            var current = new DoorGeometrySnapshot(_door);
            if (!_latest.Matches(current)) { _latest = current; _stableSince = now; }
            return now - _stableSince >= .5f && !Animating();
        }
        /// <summary>
        /// Without a usable animator the door counts as idle. Otherwise layer 0 is animating during
        /// a transition, or while a non-looping state has not reached normalizedTime 1.
        /// </summary>
        private bool Animating()
        {
            if (!_animator || !_animator.isActiveAndEnabled || !_animator.runtimeAnimatorController) return false;
            var state = _animator.GetCurrentAnimatorStateInfo(0);
            return _animator.IsInTransition(0) || (!state.loop && state.normalizedTime < 1f);
        }
    }
    /// <summary>
    /// Maps each enabled solid collider's instance ID to its world bounds at the moment of
    /// construction.
    /// </summary>
    internal sealed class DoorGeometrySnapshot
    {
        private readonly Dictionary<int, Bounds> _solids = new Dictionary<int, Bounds>();

        public DoorGeometrySnapshot(Door door)
        {
            foreach (var collider in door.GetComponentsInChildren<Collider>())
                if (collider.enabled && !collider.isTrigger) _solids.Add(collider.GetInstanceID(), collider.bounds);
        }
        /// <summary>
        /// Equal only when both hold the same collider IDs with bounds within tolerance.
        /// </summary>
        public bool Matches(DoorGeometrySnapshot other) =>
            _solids.Count == other._solids.Count && _solids.All(solid =>
                other._solids.TryGetValue(solid.Key, out var next) && SameBounds(solid.Value, next));
        /// <summary>
        /// A floor change is a collider that moved or vanished and was floor-like before or after,
        /// or a new collider that is floor-like.
        /// </summary>
        public bool ChangesFloor(DoorGeometrySnapshot other) =>
            _solids.Any(solid => MovedFloor(solid, other)) ||
            other._solids.Any(solid => !_solids.ContainsKey(solid.Key) && FloorLike(solid.Value));
        private static bool MovedFloor(KeyValuePair<int, Bounds> solid, DoorGeometrySnapshot other)
        {
            if (!other._solids.TryGetValue(solid.Key, out var next)) return FloorLike(solid.Value);
            return !SameBounds(solid.Value, next) && (FloorLike(solid.Value) || FloorLike(next));
        }
        /// <summary>
        /// The squared limit of 0.0001 lets centres and sizes differ by up to 0.01 units.
        /// </summary>
        private static bool SameBounds(Bounds a, Bounds b) =>
            (a.center - b.center).sqrMagnitude <= .0001f && (a.size - b.size).sqrMagnitude <= .0001f;
        /// <summary>
        /// Floor-like means a flat slab: the narrower horizontal side is at least 0.5 and the
        /// height is at most half of it. Example: 2 by 0.2 by 1 has a narrow side of 1 and 0.2 ≤
        /// 0.5, so it qualifies; a plank 0.3 wide does not.
        /// </summary>
        private static bool FloorLike(Bounds bounds)
        {
            float narrowSide = Mathf.Min(bounds.size.x, bounds.size.z);
            return narrowSide >= .5f && bounds.size.y <= narrowSide * .5f;
        }
    }
    internal sealed class DoorPassageVerifier
    {
        /// <summary>
        /// Found by reflection with non-public flags. If the lookup yields null, keyed doors count
        /// as openable only when they are already open.
        /// </summary>
        private static readonly MethodInfo HaveKey = typeof(Door).GetMethod(
            "HaveKey", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// Expects at least one blocker. Returns true only when every blocker belongs to the same
        /// Door as the first, which is returned through door.
        /// </summary>
        public bool Matches(IReadOnlyList<Collider> blockers, out Door door)
        {
            door = blockers[0].GetComponentInParent<Door>();
            if (!door) return false;
            foreach (var blocker in blockers)
                if (blocker.GetComponentInParent<Door>() != door) return false;
            return true;
        }

        /// <summary>
        /// Without a local player nothing is openable; with one, keyless doors are.
        /// </summary>
        public bool CanOpen(Door door)
        {
            if (!Player.m_localPlayer) return false;
            if (!door.m_keyItem) return true;
            var network = door.GetComponent<ZNetView>();
            // A non-zero networked state means the door is already open, so no key is needed.
            if (network && network.IsValid() && network.GetZDO().GetInt(ZDOVars.s_state, 0) != 0) return true;
            // Otherwise asks the door's own key check about the local player.
            return HaveKey != null && (bool)HaveKey.Invoke(door, new object[] { Player.m_localPlayer, true });
        }
    }
    internal sealed class BreakablePassageVerifier
    {
        private readonly DestructibleDamageProbe _damage;

        public BreakablePassageVerifier(DestructibleDamageProbe damage)
        {
            _damage = damage;
        }

        /// <summary>
        /// Matches when every blocker belongs to one Destructible that is not a built piece, and
        /// each blocker's narrower horizontal side is under 1.2. verified then reports whether
        /// current gear can break it, so a match can still be unverified.
        /// </summary>
        public bool Matches(IReadOnlyList<Collider> blockers, out string prefab, out bool verified)
        {
            prefab = null; verified = false;
            if (blockers.Count == 0) return false;
            var target = blockers[0].GetComponentInParent<Destructible>();
            if (!target || target.GetComponentInParent<Piece>()) return false;
            foreach (var blocker in blockers)
            {
                if (blocker.GetComponentInParent<Destructible>() != target)
                    return false;
                // A blocker 1.2 or wider on both horizontal sides rejects the whole match.
                if (Mathf.Min(blocker.bounds.size.x, blocker.bounds.size.z) < 1.2f) continue;
                return false;
            }
            prefab = target.gameObject.name.Replace("(Clone)", "").Trim();
            verified = _damage.CanBreak(target);
            return true;
        }
    }
    /// <summary>
    /// Caches CanBreak per target for one frame. The first call in a new frame clears the cache, so
    /// repeated queries in one frame scan the inventory once per target.
    /// </summary>
    internal sealed class DestructibleDamageProbe
    {
        private readonly Dictionary<Destructible, bool> _results = new Dictionary<Destructible, bool>();
        private int _frame = -1;

        public bool CanBreak(Destructible target)
        {
            if (_frame != Time.frameCount) { _frame = Time.frameCount; _results.Clear(); }
            if (!_results.TryGetValue(target, out var result)) { result = HasHealth(target) && HasEffectiveEquipment(target, Player.m_localPlayer); _results[target] = result; }
            return result;
        }
        /// <summary>
        /// Reads the networked health and falls back to the prefab's m_health. A missing or invalid
        /// network view counts as no health.
        /// </summary>
        private static bool HasHealth(Destructible target)
        {
            var network = target.GetComponent<ZNetView>();
            return network && network.IsValid() && network.GetZDO().GetFloat(ZDOVars.s_health, target.m_health) > 0f;
        }
        /// <summary>
        /// Tries the equipped weapon first, then every inventory item.
        /// </summary>
        private static bool HasEffectiveEquipment(Destructible target, Player player)
        {
            if (!player) return false;
            var inventory = player.GetInventory();
            if (CanDamage(target, player.GetCurrentWeapon(), inventory)) return true;
            foreach (var item in inventory.GetAllItems()) if (CanDamage(target, item, inventory)) return true;
            return false;
        }
        private static bool CanDamage(Destructible target, ItemDrop.ItemData item, Inventory inventory)
        {
            // Skips null items, empty stacks, items that are neither weapons nor tools, and items
            // worn out where durability applies. Either the primary or the secondary attack may
            // qualify.
            if (item == null || item.m_stack <= 0 || !item.IsWeapon() && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Tool ||
                item.m_shared.m_useDurability && item.m_durability <= 0f) return false;
            return EffectiveAttack(target, item, item.m_shared.m_attack, inventory) ||
                EffectiveAttack(target, item, item.m_shared.m_secondaryAttack, inventory);
        }
        private static bool EffectiveAttack(Destructible target, ItemDrop.ItemData item, Attack attack, Inventory inventory)
        {
            // Rejects attacks with no animation, no damage multiplier, a dungeon ban, no attack
            // type, or the TriggerProjectile type.
            if (attack == null || string.IsNullOrEmpty(attack.m_attackAnimation) || attack.m_damageMultiplier <= 0f ||
                attack.m_cantUseInDungeon || attack.m_attackType == Attack.AttackType.None ||
                attack.m_attackType == Attack.AttackType.TriggerProjectile) return false;
            // Weapons without an ammo type are tested alone. Others need some compatible ammo in
            // the same inventory whose combined damage is effective.
            if (string.IsNullOrEmpty(item.m_shared.m_ammoType))
                return EffectiveDamage(target, item, attack, null);
            foreach (var ammo in inventory.GetAllItems())
                if (CompatibleAmmo(item, ammo) && EffectiveDamage(target, item, attack, ammo)) return true;
            return false;
        }
        /// <summary>
        /// Ammo must be in stock, share the weapon's ammo type, and be ammo, non-equipable ammo or
        /// a consumable.
        /// </summary>
        private static bool CompatibleAmmo(ItemDrop.ItemData weapon, ItemDrop.ItemData ammo)
        {
            var type = ammo.m_shared.m_itemType;
            return ammo.m_stack > 0 && ammo.m_shared.m_ammoType == weapon.m_shared.m_ammoType &&
                (type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.AmmoNonEquipable ||
                 type == ItemDrop.ItemData.ItemType.Consumable);
        }
        /// <summary>
        /// Simulates the hit: the tool tier gate comes first, then ammo damage is added, the attack
        /// multiplier is applied, then the target's resistances. Any positive total counts as
        /// effective.
        /// </summary>
        private static bool EffectiveDamage(Destructible target, ItemDrop.ItemData item, Attack attack, ItemDrop.ItemData ammo)
        {
            var data = new HitData
            {
                m_toolTier = (short)item.m_shared.m_toolTier,
                m_itemWorldLevel = (byte)item.m_worldLevel,
                m_damage = item.GetDamage()
            };
            if (!data.CheckToolTier(target.m_minToolTier)) return false;
            if (ammo != null) data.m_damage.Add(ammo.GetDamage());
            data.m_damage.Modify(attack.m_damageMultiplier);
            data.ApplyResistance(target.m_damages, out _);
            return data.GetTotalDamage() > 0f;
        }
    }
    internal static class CachedGeometryBinding
    {
        /// <summary>
        /// Complete only when the session has no partial, unscanned or dirty geometry. The entrance
        /// is stored only if the session actually observed one.
        /// </summary>
        public static CachedGeometry Capture(DungeonSession session)
        {
            return new CachedGeometry(session.Scan.Graph, session.Layout)
            {
                Spacing = session.Scan.Spacing,
                Truncated = session.Scan.Truncated,
                Complete = !session.HasPartialGeometry && !session.GeometryNeedsScan && !session.GeometryDirty,
                Entrance = session.Area.ObservedEntrance ? session.Area.Entrance : null
            };
        }
        /// <summary>
        /// Rebuilds the lookup indexes a ScanResult needs from a cached graph. Cancellation is
        /// checked once per node and is passed into the special-passage build, throwing
        /// OperationCanceledException when requested.
        /// </summary>
        public static ScanResult Index(CachedGeometry geometry, System.Threading.CancellationToken cancellation)
        {
            var scan = new ScanResult(geometry.Graph)
            {
                Spacing = geometry.Spacing,
                Truncated = geometry.Truncated
            };
            for (int i = 0; i < scan.Graph.Nodes.Count; i++)
            {
                cancellation.ThrowIfCancellationRequested();
                IndexColumn(scan, i);
                IndexTraversals(scan, i);
            }
            // Enumerating drives Build to its end; the yielded masks are discarded.
            foreach (var mask in scan.SpecialPassages.Build(scan.Graph, cancellation))
            {
                // Mask construction is resumable; callers only require completion.
            }
            return scan;
        }
        /// <summary>
        /// The column key is the node position divided by spacing and rounded on x and z. Example:
        /// spacing 0.5 and x 1.3 give 2.6, which becomes key 3.
        /// </summary>
        private static void IndexColumn(ScanResult scan, int index)
        {
            var node = scan.Graph.Nodes[index];
            var key = ((int)Math.Round(node.Position.x / scan.Spacing),
                (int)Math.Round(node.Position.z / scan.Spacing));
            if (!scan.Columns.TryGetValue(key, out var column))
            {
                column = new List<int>();
                scan.Columns.Add(key, column);
            }
            column.Add(index);
        }
        /// <summary>
        /// Records only NonAuthoritativeJump and RestorePortal edges, keyed by the node keys at
        /// both ends. A later edge between the same pair overwrites an earlier one.
        /// </summary>
        private static void IndexTraversals(ScanResult scan, int index)
        {
            var node = scan.Graph.Nodes[index];
            foreach (var edge in node.Edges)
            {
                if (edge.Kind != PassageKind.NonAuthoritativeJump && edge.Kind != PassageKind.RestorePortal)
                    continue;
                scan.TraversalCandidates[(node.Key, scan.Graph.Nodes[edge.To].Key)] = edge;
            }
        }
        /// <summary>
        /// Installs a rebuilt scan into the session and bumps GeometryRevision. Navigation is ready
        /// only for complete geometry that has not been dirtied since; incomplete or dirty geometry
        /// stays flagged for scanning. A cached entrance is adopted only when the session has not
        /// observed one itself.
        /// </summary>
        public static void Restore(DungeonSession session, CachedGeometry geometry, ScanResult scan)
        {
            session.Scan = scan;
            session.Layout = geometry.Layout;
            session.Floors = geometry.Layout.Levels;
            session.NavigationReady = geometry.Complete && !session.GeometryDirty;
            session.HasPartialGeometry = !geometry.Complete;
            session.GeometryNeedsScan = !geometry.Complete || session.GeometryDirty;
            session.GeometryRevision++;
            if (!session.Area.ObservedEntrance && geometry.Entrance.HasValue)
            {
                session.Area.Entrance = geometry.Entrance;
                session.Area.ObservedEntrance = true;
            }
        }
    }
}
