// Stand-in for Unity's immediate-mode GUI (not the real engine): GUI.Box and GUI.Label record what they draw for the host to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperCenter = 1, MiddleCenter = 4 }

    public partial class GUIStyleState
    {
        public Color textColor = Color.white;
    }

    public partial class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public bool wordWrap, richText = true;
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize; wordWrap = other.wordWrap; richText = other.richText; alignment = other.alignment;
        }
    }

    public partial class GUIContent
    {
        /// <summary>
        /// A new empty content is made on each access, unlike Unity, where none is one shared
        /// static instance.
        /// </summary>
        public static GUIContent none => new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public sealed partial class GUISkin
    {
        public GUIStyle label = new GUIStyle(), box = new GUIStyle { alignment = TextAnchor.UpperCenter };
    }

    // One thing drawn: "Box" or "Label", where, its text and the colour it was drawn in.
    public readonly partial struct GuiDrawn
    {
        public readonly string Kind, Text;
        public readonly Rect Rect;
        public readonly Color Color;
        public GuiDrawn(string kind, Rect rect, string text, Color color) { Kind = kind; Rect = rect; Text = text; Color = color; }
        public override string ToString() => $"{Kind} {Rect} \"{Text}\" {Color}";
    }

    public static partial class GUI
    {
        internal static readonly List<GuiDrawn> Drawn = new List<GuiDrawn>();
        public static GUISkin skin { get; set; } = new GUISkin();

        static void Record(string kind, Rect rect, string text, GUIStyle style) => Drawn.Add(new GuiDrawn(kind, rect, text ?? "", style.normal.textColor));

        public static void Box(Rect position, GUIContent content) => Record("Box", position, content?.text, skin.box);
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text, style);
    }
}
