// Stand-in for Unity's Canvas (not the real engine): marks the root of a UI hierarchy, found by GameUiStyle.MapCanvas.
namespace UnityEngine
{
    public sealed partial class Canvas : Behaviour { }
}
