// Stand-in for the game's TextInput (not the real game): the text dialog; it asks with a prompt and hands the typed text to its receiver.
using UnityEngine;

public partial class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public string m_topic = "";
    public string m_text = "";
    public int m_charLimit;
    private TextReceiver m_queuedSign;
    private bool m_visible;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsVisible() => instance && instance.m_visible;

    /// <summary>Opens the dialog with the prompt and the receiver's current text.</summary>
    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign; m_topic = topic; m_charLimit = charLimit;
        m_text = sign.GetText() ?? "";
        m_visible = true;
    }

    /// <summary>Types into the dialog's field, up to its character limit.</summary>
    public void setText(string text) => m_text = m_charLimit > 0 && text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text;

    /// <summary>Enter: closes the dialog and hands the text to the receiver.</summary>
    public void OnEnter()
    {
        if (!m_visible) return;
        var sign = m_queuedSign;
        Hide();
        sign?.SetText(m_text);
    }

    public void Hide() { m_visible = false; m_queuedSign = null; }
}
