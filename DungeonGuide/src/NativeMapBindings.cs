/*
 * Reaches the game Minimap's non-public fields by reflection: the small and large map images, the
 * large map root and the chrome objects (pin roots, markers, biome names) for either map size.
 * Every property looks its field up again on each access, so results follow the map's current
 * state. A field that is absent or holds another type gives null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
namespace DungeonGuide
{
	sealed class NativeMapBindings
	{
		const string MapImageSmallField = "m_mapImageSmall";
		const string MapImageLargeField = "m_mapImageLarge";
		const string LargeRootField = "m_largeRoot";
		const string PinRootLargeField = "m_pinRootLarge";
		const string PinNameRootLargeField = "m_pinNameRootLarge";
		const string LargeMarkerField = "m_largeMarker";
		const string LargeShipMarkerField = "m_largeShipMarker";
		const string BiomeNameLargeField = "m_biomeNameLarge";
		const string PinRootSmallField = "m_pinRootSmall";
		const string PinNameRootSmallField = "m_pinNameRootSmall";
		const string SmallMarkerField = "m_smallMarker";
		const string SmallShipMarkerField = "m_smallShipMarker";
		const string BiomeNameSmallField = "m_biomeNameSmall";
		static readonly string[] s_largeChrome = { PinRootLargeField, PinNameRootLargeField, LargeMarkerField, LargeShipMarkerField, BiomeNameLargeField };
		static readonly string[] s_smallChrome = { PinRootSmallField, PinNameRootSmallField, SmallMarkerField, SmallShipMarkerField, BiomeNameSmallField };
		readonly Minimap _boundMap;
		/// <summary>
		/// The bound map is fixed for the instance's lifetime; reading another Minimap needs a new
		/// NativeMapBindings.
		/// </summary>
		public NativeMapBindings(Minimap map) { _boundMap = map; }
		/// <summary>
		/// The as-cast yields null when the field holds something other than a RawImage, the same
		/// as when the field is missing.
		/// </summary>
		public RawImage SmallImage { get { return Field(MapImageSmallField) as RawImage; } }
		public RawImage LargeImage { get { return Field(MapImageLargeField) as RawImage; } }
		public GameObject LargeRoot { get { return Object(LargeRootField); } }
		/// <summary>
		/// Fields are looked up by name. A missing field or an unbound value gives null rather than
		/// an error.
		/// </summary>
		object Field(string name) { return _boundMap.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(_boundMap); }
		/// <summary>
		/// Accepts a field holding either a GameObject or any Component, for which it takes the
		/// component's GameObject. Any other type, or null, gives null.
		/// </summary>
		GameObject Object(string name) { object value = Field(name); return value is GameObject game ? game : (value as Component)?.gameObject; }
		/// <summary>
		/// This can yield null for chrome elements that the map does not have.
		/// </summary>
		public IEnumerable<GameObject> Chrome(bool big) { foreach (string name in big ? s_largeChrome : s_smallChrome) yield return Object(name); }
	}
}
