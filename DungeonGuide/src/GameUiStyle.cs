using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonGuide
{
    // The game's own panel, button and text look, read from its live UI, so the guide's controls
    // match it. Plain defaults stand where the game shows none.
    internal sealed class GameUiStyle
    {
        public Sprite PanelSprite { get; private set; }
        public Material PanelMaterial { get; private set; }
        public Image.Type PanelType { get; private set; } = Image.Type.Simple;
        public Color PanelColor { get; private set; } = new Color(0.1f, 0.08f, 0.06f, 0.9f);
        public Sprite ButtonSprite { get; private set; }
        public Material ButtonMaterial { get; private set; }
        public Image.Type ButtonType { get; private set; } = Image.Type.Simple;
        public Color ButtonColor { get; private set; } = new Color(0.32f, 0.25f, 0.17f, 1f);
        public ColorBlock Colors { get; private set; } = ColorBlock.defaultColorBlock;
        public SpriteState Sprites { get; private set; }
        public Selectable.Transition Transition { get; private set; } = Selectable.Transition.ColorTint;
        public TMP_FontAsset Font { get; private set; }
        public Material FontMaterial { get; private set; }
        public Color TextColor { get; private set; } = Color.white;

        public static GameUiStyle Read()
        {
            var style = new GameUiStyle();
            // The large map's own panel and buttons come first; any live ones in the scene stand
            // in when the map has none. A panel is an image with a sprite that is no button face,
            // sliced ones first.
            GameObject map = Minimap.instance ? new NativeMapBindings(Minimap.instance).LargeRoot : null;
            Image panel = Live<Image>(map).Where(image => image.sprite && !image.GetComponent<Button>())
                .OrderBy(image => image.type != Image.Type.Sliced).FirstOrDefault();
            Button button = Live<Button>(map).FirstOrDefault();
            Image face = button ? button.GetComponent<Image>() : null;
            TMP_Text text = Live<TMP_Text>(button ? button.gameObject : map).FirstOrDefault();
            if (panel)
            {
                style.PanelSprite = panel.sprite;
                style.PanelMaterial = panel.material;
                style.PanelType = panel.type;
                style.PanelColor = panel.color;
            }
            if (button)
            {
                style.Colors = button.colors;
                style.Sprites = button.spriteState;
                style.Transition = button.transition;
            }
            if (face)
            {
                style.ButtonSprite = face.sprite;
                style.ButtonMaterial = face.material;
                style.ButtonType = face.type;
                style.ButtonColor = face.color;
            }
            if (text)
            {
                style.Font = text.font;
                style.FontMaterial = text.fontSharedMaterial;
                style.TextColor = text.color;
            }
            return style;
        }

        // The canvas that holds the game's small map, or else the first live canvas.
        public static Transform MapCanvas()
        {
            RawImage small = Minimap.instance ? new NativeMapBindings(Minimap.instance).SmallImage : null;
            Canvas canvas = small ? small.GetComponentInParent<Canvas>(true) : null;
            if (!canvas)
            {
                canvas = Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None).FirstOrDefault();
            }
            return canvas ? canvas.transform : null;
        }

        // Those under root first, then the scene's active ones.
        private static System.Collections.Generic.IEnumerable<T> Live<T>(GameObject root) where T : Component =>
            (root ? root.GetComponentsInChildren<T>(true) : new T[0])
                .Concat(Object.FindObjectsByType<T>(FindObjectsSortMode.None));
    }
}
