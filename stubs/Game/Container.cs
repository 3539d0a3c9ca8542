// Stand-in for the game's Container (not the real game): a chest with a name and an inventory.
using UnityEngine;

public partial class Container : MonoBehaviour
{
    public string m_name = "Chest";
    private readonly Inventory m_inventory = new Inventory("Chest");

    public Inventory GetInventory() => m_inventory;

    /// <summary>The text shown while the crosshair is on it: its name and how to open it.</summary>
    public string GetHoverText()
    {
        string name = Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
        return name + "\n[E] Open";
    }
}
