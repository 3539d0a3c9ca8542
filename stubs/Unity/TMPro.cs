// Stand-in for TextMesh Pro (not the real engine): text components that hold what is set and measure text plainly (0.5 × size a character, 1.2 × size a line plus line spacing).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Left = 3, Center
    }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public partial class TMP_FontAsset : UnityEngine.Object { }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f, lineSpacing;
        public bool enableAutoSizing, richText = true;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;

        public bool enableWordWrapping
        {
            get => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        // Lines wrap at word breaks when wrapping is on and a width is given; lineSpacing adds hundredths of the size between lines.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float charWidth = 0.5f * fontSize;
            int perLine = enableWordWrapping && width > 0f ? Math.Max(1, (int)(width / charWidth)) : int.MaxValue;
            var lines = new List<int>();
            foreach (var paragraph in (text ?? "").Split('\n'))
            {
                int current = 0;
                foreach (var word in paragraph.Split(' '))
                {
                    int needed = current == 0 ? word.Length : current + 1 + word.Length;
                    if (current > 0 && needed > perLine) { lines.Add(current); current = word.Length; }
                    else current = needed;
                }
                lines.Add(current);
            }
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l);
            return new Vector2(longest * charWidth, lines.Count * 1.2f * fontSize + (lines.Count - 1) * lineSpacing * 0.01f * fontSize);
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
