// Stand-in for the game's Chat (not the real game): the chat window, which has focus while the player types a line.
using UnityEngine;

public partial class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public bool HasFocus() => m_focused;
}
