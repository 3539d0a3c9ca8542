/*
 * Picks the player's grappling item and captures how its shot flies. Find returns the first
 * inventory item whose attack projectile spawns a GrapplingPoint on hit and passes the flight
 * checks. It records that item's speed, gravity, lifetime, hit radius and usable range.
 * IsAvailable rechecks before use that the item can still be fired, and ShotOrigin predicts where
 * the shot leaves the player.
 */
using UnityEngine;

namespace DungeonGuide {
internal sealed class GrappleEquipment {
	public ItemDrop.ItemData Item { get; }
	public GrapplingPoint Attachment { get; }
	public float Range { get; }
	public float Speed { get; }
	public float Gravity { get; }
	public float Lifetime { get; }
	public float Radius { get; }
	GrappleEquipment(ItemDrop.ItemData item, GrapplingPoint attachment,
		Projectile projectile, float range) {
		Item = item;
		Attachment = attachment;
		Range = range;
		Speed = item.m_shared.m_attack.m_projectileVel;
		Gravity = projectile.m_gravity;
		Lifetime = projectile.m_ttl;
		// The 0.1 m floor keeps clearance casts from using a zero-size sphere.
		Radius = Mathf.Max(.1f, projectile.m_rayRadius);
	}
	public bool IsAvailable(Player player) =>
		player && !player.IsDead() && !player.IsTeleporting() &&
		player.GetInventory().GetAllItems().Contains(Item) &&
		(!Item.m_shared.m_useDurability || Item.m_durability > 0) &&
		player.GetStamina() >= Item.m_shared.m_attack.m_attackStamina;
	public Vector3 ShotOrigin(Vector3 ground, Vector3 landing) {
		var attack = Item.m_shared.m_attack;
		var direction = landing - ground;
		direction.y = 0;
		// When landing is within 0.1 m horizontally of ground, such as straight above it, world
		// forward is used as the direction.
		direction = direction.sqrMagnitude > .01f ? direction.normalized : Vector3.forward;
		// Cross(up, direction) is the horizontal side to the right of direction, so with direction
		// forward it is world right.
		var side = Vector3.Cross(Vector3.up, direction);
		return ground + Vector3.up * attack.m_attackHeight + direction * attack.m_attackRange +
			side * attack.m_attackOffset;
	}
	public static GrappleEquipment Find(Player player) {
		if (!player || player.IsDead() || player.IsTeleporting()) return null;
		foreach (var item in player.GetInventory().GetAllItems()) {
			var inferred = Inspect(item, player);
			if (inferred != null) return inferred;
		}
		return null;
	}

	private static GrappleEquipment Inspect(ItemDrop.ItemData item, Player player) {
		var attack = item.m_shared.m_attack;
		var projectile = attack?.m_attackProjectile?.GetComponent<Projectile>();
		var attachment = projectile?.m_spawnOnHit?.GetComponent<GrapplingPoint>();
		// Rejects projectiles with drag, bow draw, random velocity, a named origin joint or a
		// dungeon restriction. It also rejects items that are broken or need more stamina than the
		// player has.
		if (!attachment || projectile.m_drag != 0 || attack.m_bowDraw || attack.m_randomVelocity ||
			attack.m_cantUseInDungeon || !string.IsNullOrEmpty(attack.m_attackOriginJoint) ||
			(item.m_shared.m_useDurability && item.m_durability <= 0) ||
			player.GetStamina() < attack.m_attackStamina) return null;
		// The range is the shorter of rope length and velocity times lifetime. For example, 40 m/s
		// for 0.5 s gives 20 m against a 30 m rope, so the range is 20 m. Without a positive
		// lifetime only the rope length counts.
		float byFlight = projectile.m_ttl > 0 ? attack.m_projectileVel * projectile.m_ttl : attachment.m_maxLength;
		float usable = Mathf.Min(attachment.m_maxLength, byFlight);
		return usable > 0 && !float.IsInfinity(usable) && !float.IsNaN(usable) ?
			new GrappleEquipment(item, attachment, projectile, usable) : null;
	}
}
}
