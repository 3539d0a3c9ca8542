// Stand-in for the game's GrapplingBlocker (not the real game): marks geometry a grapple hook cannot hold on to.
using UnityEngine;

public partial class GrapplingBlocker : MonoBehaviour
{
}
