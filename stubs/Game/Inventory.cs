// Stand-in for the game's Inventory (not the real game): a named list of item stacks.
using System.Collections.Generic;

public partial class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public string m_name;

    public Inventory(string name) { m_name = name; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool HaveItem(string name) => m_inventory.Exists(i => i.m_shared.m_name == name && i.m_stack > 0);
}
