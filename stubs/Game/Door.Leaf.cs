// Stand-in for the game's Door (not the real game), continued: as the game's door animates after SetState, the leaf swings in the
// next Update: its solid colliders are off while the stored state is open.
using UnityEngine;

public partial class Door : MonoBehaviour
{
    private void Update()
    {
        var view = View;
        bool closed = !view || !view.IsValid() || view.GetZDO().GetInt(ZDOVars.s_state, 0) == 0;
        foreach (var collider in GetComponentsInChildren<Collider>(true))
            if (!collider.isTrigger) collider.enabled = closed;
    }
}
