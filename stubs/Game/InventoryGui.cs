// Stand-in for the game's InventoryGui (not the real game): the inventory screen with its container panel and the container shown in it.
using UnityEngine;

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    private Container m_currentContainer;
    private RectTransform m_container;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
        m_container = (RectTransform)new GameObject("Container", typeof(RectTransform)).transform;
        m_container.SetParent(transform, false);
        m_container.gameObject.SetActive(false);
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsVisible() => instance && instance.m_visible;

    /// <summary>Opens the inventory, with the container's panel when a container is given.</summary>
    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        m_container.gameObject.SetActive(container);
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_container.gameObject.SetActive(false);
    }
}
