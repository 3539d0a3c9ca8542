// Stand-in for the game's GrapplingPoint (not the real game): a grapple hook's attachment with its rope length.
using UnityEngine;

public partial class GrapplingPoint : MonoBehaviour
{
    /// <summary>The attachment the local player currently hangs from, if any.</summary>
    public static GrapplingPoint m_localGrappler;
    public float m_maxLength = 30f;
    /// <summary>Layers the hook holds on to.</summary>
    public int m_attachMask = ~0;

    public bool CanAttach(GameObject target) =>
        target && (m_attachMask & (1 << target.layer)) != 0 && !target.GetComponentInParent<GrapplingBlocker>();
}
