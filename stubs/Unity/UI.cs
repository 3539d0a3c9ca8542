// Stand-in for Unity's uGUI components (not the real engine): graphics, buttons with click events, scroll views and layout settings that hold what is set.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public partial class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }
}

namespace UnityEngine
{
    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract partial class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        /// <summary>
        /// Unset, this stub's material is null, whereas Unity's Graphic returns its default
        /// material when none is assigned.
        /// </summary>
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public partial struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public partial struct SpriteState { }

    public partial struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode;
    }

    public partial class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }
        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic;
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public partial class Scrollbar : Selectable
    {
        public enum Direction { BottomToTop = 2 }
        public RectTransform handleRect;
        public Direction direction;
    }

    public partial class ScrollRect : UIBehaviour
    {
        public enum MovementType { Elastic = 1, Clamped }
        public enum ScrollbarVisibility { AutoHide = 1 }
        public RectTransform content, viewport;
        public bool horizontal = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public Vector2 velocity;

        public void StopMovement() => velocity = Vector2.zero;

        float Hidden => content.rect.height - (viewport ? viewport : (RectTransform)transform).rect.height;

        // 1 shows the top of a top-anchored content, 0 its bottom.
        public float verticalNormalizedPosition
        {
            // Unity's ScrollRect computes this from the content and viewport bounds. This stub
            // uses only the content's anchored y, and it gives a fixed 1 whenever nothing is
            // hidden.
            get => Hidden <= 0f ? 1f : 1f - content.anchoredPosition.y / Hidden;
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * Mathf.Max(0f, Hidden));
        }
    }

    public abstract partial class LayoutGroup : UIBehaviour { }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { FixedColumnCount = 1 }
        public Constraint constraint;
        public int constraintCount = 2;
        public Vector2 cellSize = new Vector2(100f, 100f), spacing;
    }

    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { PreferredSize = 2 }
        public FitMode verticalFit;
    }

    public partial class RectMask2D : UIBehaviour { }
}
