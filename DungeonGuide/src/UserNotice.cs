/*
 * Shows text as a centered HUD message, and does nothing while no message HUD instance exists.
 */
using UnityEngine;

namespace DungeonGuide
{
    internal sealed class UserNotice
    {
        public void Show(string text) { if (MessageHud.instance) MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text); }
    }
}
