/*
 * Tracks whether the local player's tool situation may have changed. Changed compares the player,
 * the held weapon reference, the world level, the locked-tools global key and a per-item snapshot.
 * On any difference it rebuilds the snapshot and returns true, and Reset makes the next call
 * report a change.
 */
using System.Collections.Generic;

namespace DungeonGuide;

/// <summary>
/// Captures only the player's own tool state that can change navigation
/// passability and verified passage geometry.
/// 
/// NOT RESPONSIBLE FOR: inventory mechanics, scanning, removal, remapping, or rendering details.
/// </summary>
internal sealed class PassageEquipmentWatch
{
  /// <summary>
  /// Last seen state of each inventory item; the whole map is rebuilt whenever a change is
  /// reported.
  /// </summary>
  private readonly Dictionary<ItemDrop.ItemData, (int quality, int level,
                                                  int tier, bool present)>
      _known = [];
  private Player _player;
  private ItemDrop.ItemData _weapon;
  private int _worldLevel;
  private bool _lockedTools;

  public bool Changed(Player player)
  {
    var items = player.GetInventory().GetAllItems();
    var weapon = player.GetCurrentWeapon();
    var lockedTools =
        ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.WorldLevelLockedTools);
    // The first call always falls through here because _player starts null.
    if (_player == player && ReferenceEquals(_weapon, weapon) &&
        _worldLevel == Game.m_worldLevel && _lockedTools == lockedTools &&
        Matches(items))
        return false;
    _player = player;
    _weapon = weapon;
    _worldLevel = Game.m_worldLevel;
    _lockedTools = lockedTools;
    _known.Clear();
    foreach (var item in items) _known[item] = State(item);
    return true;
  }

  private bool Matches(List<ItemDrop.ItemData> items)
  {
    // Comparing counts first catches removed items, which the loop below cannot see because it
    // walks only the current items.
    if (_known.Count != items.Count) return false;
    foreach (var item in items)
    {
      if (_known.TryGetValue(item, out var before) && before == State(item))
        continue;
      return false;
    }
    return true;
  }

  /// <summary>
  /// An item counts as present only with a nonzero stack and, if it uses durability, durability
  /// above zero, so a tool that breaks flips this to false.
  /// </summary>
  private static (int quality, int level, int tier, bool present) State(
      ItemDrop.ItemData item) =>
      (item.m_quality, item.m_worldLevel, item.m_shared.m_toolTier,
       item.m_stack > 0 &&
           (!item.m_shared.m_useDurability || item.m_durability > 0f));

  public void Reset()
  {
    _known.Clear();
    _player = null;
    _weapon = null;
  }
}
