// Stand-in for the game's Minimap (not the real game): the small and large map panels with their images, pins and markers, the map mode and the map's pointer handlers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public static Minimap instance;
    public MapMode m_mode = MapMode.None;
    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public RawImage m_mapImageSmall;
    public RawImage m_mapImageLarge;
    public RectTransform m_pinRootSmall, m_pinNameRootSmall, m_smallMarker, m_smallShipMarker;
    public RectTransform m_pinRootLarge, m_pinNameRootLarge, m_largeMarker, m_largeShipMarker;
    public TMP_Text m_biomeNameSmall, m_biomeNameLarge;
    /// <summary>The world point the large map is centred on.</summary>
    public Vector3 m_mapCenter;
    /// <summary>The pointer handlers that ran, in order (what the game's own map did with clicks).</summary>
    public readonly List<string> m_handled = new List<string>();

    private void Awake()
    {
        instance = this;
        // Small map: a 200 px square in the top right corner; large map: the whole screen with a margin.
        m_smallRoot = Panel("small", transform, new Vector2(1f, 1f), new Vector2(1f, 1f)).gameObject;
        ((RectTransform)m_smallRoot.transform).pivot = Vector2.one;
        ((RectTransform)m_smallRoot.transform).sizeDelta = new Vector2(200f, 200f);
        m_largeRoot = Panel("large", transform, Vector2.zero, Vector2.one).gameObject;
        m_mapImageSmall = Panel("map_small", m_smallRoot.transform, Vector2.zero, Vector2.one).gameObject.AddComponent<RawImage>();
        m_mapImageLarge = Panel("map_large", m_largeRoot.transform, new Vector2(0.1f, 0.1f), new Vector2(0.9f, 0.9f)).gameObject.AddComponent<RawImage>();
        Chrome(m_mapImageSmall.transform, out m_pinRootSmall, out m_pinNameRootSmall, out m_smallMarker, out m_smallShipMarker, out m_biomeNameSmall);
        Chrome(m_mapImageLarge.transform, out m_pinRootLarge, out m_pinNameRootLarge, out m_largeMarker, out m_largeShipMarker, out m_biomeNameLarge);
        SetMapMode(MapMode.Small);
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>The map key (M) opens and closes the large map.</summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M)) SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
    }

    private static RectTransform Panel(string name, Transform parent, Vector2 min, Vector2 max)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = min; rect.anchorMax = max; rect.sizeDelta = Vector2.zero;
        return rect;
    }

    private static void Chrome(Transform image, out RectTransform pins, out RectTransform names, out RectTransform marker,
        out RectTransform ship, out TMP_Text biome)
    {
        pins = Panel("pin_root", image, Vector2.zero, Vector2.one);
        names = Panel("pin_name_root", image, Vector2.zero, Vector2.one);
        marker = Panel("player_marker", image, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f));
        ship = Panel("ship_marker", image, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f));
        biome = Panel("biome_name", image, new Vector2(0f, 1f), new Vector2(1f, 1f)).gameObject.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>Open while the large map's panel is shown.</summary>
    public static bool IsOpen() => instance && instance.m_largeRoot.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        m_smallRoot.SetActive(mode == MapMode.Small);
        m_largeRoot.SetActive(mode == MapMode.Large);
    }

    /// <summary>Opens the large map centred on the point.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowPointOnMap(Vector3 point)
    {
        SetMapMode(MapMode.Large);
        m_mapCenter = point;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void OnMapLeftDown() => m_handled.Add(nameof(OnMapLeftDown));
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnMapLeftUp() => m_handled.Add(nameof(OnMapLeftUp));
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnMapDblClick() => m_handled.Add(nameof(OnMapDblClick));
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnMapLeftClick() => m_handled.Add(nameof(OnMapLeftClick));
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnMapMiddleClick() => m_handled.Add(nameof(OnMapMiddleClick));
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnSmallMapClick() => m_handled.Add(nameof(OnSmallMapClick));
    [MethodImpl(MethodImplOptions.NoInlining)] public void RemovePinUnderPointer() => m_handled.Add(nameof(RemovePinUnderPointer));
    [MethodImpl(MethodImplOptions.NoInlining)] public void DebugTeleport() => m_handled.Add(nameof(DebugTeleport));
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnPressedPingIcon() => m_handled.Add(nameof(OnPressedPingIcon));
    [MethodImpl(MethodImplOptions.NoInlining)] public void ShowPinNameInput() => m_handled.Add(nameof(ShowPinNameInput));
}
