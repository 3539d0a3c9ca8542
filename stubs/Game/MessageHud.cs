// Stand-in for the game's MessageHud (not the real game): shows notices to the player; here each is kept and printed as "[Notice] text".
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { Center = 2 }

    public static MessageHud instance;
    public readonly List<(MessageType type, string text)> m_messages = new List<(MessageType, string)>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public void ShowMessage(MessageType type, string text)
    {
        m_messages.Add((type, text));
        Console.WriteLine("[Notice] " + text);
    }
}
