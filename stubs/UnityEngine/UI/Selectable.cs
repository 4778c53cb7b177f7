// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, Slider, Scrollbar and their ColorBlock, SpriteState and
// Navigation (Unity UI): selection states and transitions, navigation (explicit, or the nearest in the direction), events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        internal static ColorBlock Default => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }

        public Sprite pressedSprite { get; set; }

        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }

        public Selectable selectOnUp { get; set; }

        public Selectable selectOnDown { get; set; }

        public Selectable selectOnLeft { get; set; }

        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4
        }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField]
        Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField]
        Transition m_Transition = Transition.ColorTint;
        [SerializeField]
        ColorBlock m_Colors = ColorBlock.Default;
        [SerializeField]
        SpriteState m_SpriteState;
        [SerializeField]
        bool m_Interactable = true;
        [SerializeField]
        Graphic m_TargetGraphic;
        bool m_PointerInside, m_PointerDown, m_HasSelection;

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set
            {
                m_Transition = value;
                Evaluate();
            }
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set
            {
                m_Colors = value;
                Evaluate();
            }
        }

        public SpriteState spriteState
        {
            get => m_SpriteState;
            set
            {
                m_SpriteState = value;
                Evaluate();
            }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set
            {
                m_TargetGraphic = value;
                Evaluate();
            }
        }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                Evaluate();
            }
        }

        /// <summary>
        /// Only the interactable flag counts here. Unity's Selectable also returns false when an
        /// enclosing CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : m_PointerDown ? SelectionState.Pressed : m_HasSelection ? SelectionState.Selected : m_PointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        void Evaluate()
        {
            if (IsActive())
            {
                DoStateTransition(currentSelectionState, false);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Add(this);
            m_HasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            m_PointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        /// <summary>
        /// The reset goes through DoStateTransition, so a tint is set to normalColor times
        /// colorMultiplier, and nothing changes when the object is inactive in the hierarchy.
        /// Unity's Selectable resets a tint to white.
        /// </summary>
        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            m_PointerInside = m_PointerDown = m_HasSelection = false;
            DoStateTransition(SelectionState.Normal, true);
            base.OnDisable();
        }

        /// <summary>
        /// instant has no effect, since CrossFadeColor applies the colour at once whatever
        /// fadeDuration is, and the Animation transition does nothing. Unity fades over
        /// fadeDuration unless instant is set and fires animator triggers. Its SpriteState also has
        /// a sprite for Selected, which here shows the base sprite.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (m_Transition == Transition.ColorTint && m_TargetGraphic != null)
            {
                Color tint = state == SelectionState.Disabled ? m_Colors.disabledColor : state == SelectionState.Pressed ? m_Colors.pressedColor
                    : state == SelectionState.Selected ? m_Colors.selectedColor : state == SelectionState.Highlighted ? m_Colors.highlightedColor : m_Colors.normalColor;
                m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier);
            }
            else if (m_Transition == Transition.SpriteSwap && m_TargetGraphic is Image image)
            {
                image.m_OverrideSprite = state == SelectionState.Disabled ? m_SpriteState.disabledSprite : state == SelectionState.Pressed ? m_SpriteState.pressedSprite
                    : state == SelectionState.Highlighted ? m_SpriteState.highlightedSprite : null;
            }
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // ---- navigation ----

        internal Selectable FindSelectable(Vector3 dir)
        {
            // Unity's Navigation also has a wrap-around option that lets this search jump to the
            // far side when nothing lies ahead. This stub has none.
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 from = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
            float best = float.NegativeInfinity;
            Selectable found = null;
            foreach (Selectable other in s_Selectables)
            {
                if (other == this || other == null || !other.IsInteractable() || other.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 center = other.transform is RectTransform rt ? (Vector3)rt.rect.center : Vector3.zero;
                Vector3 toOther = other.transform.TransformPoint(center) - from;
                float dot = Vector3.Dot(dir, toOther);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / toOther.sqrMagnitude;
                if (score > best)
                {
                    best = score;
                    found = other;
                }
            }
            return found;
        }

        static Vector3 EdgePoint(RectTransform rect, Vector3 dir)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }
            if (dir != Vector3.zero)
            {
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            }
            Rect r = rect.rect;
            return r.center + Vector2.Scale(r.size, (Vector2)dir * 0.5f);
        }

        Selectable FindOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
        }

        public virtual Selectable FindSelectableOnLeft() => FindOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);

        public virtual Selectable FindSelectableOnRight() => FindOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);

        public virtual Selectable FindSelectableOnUp() => FindOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);

        public virtual Selectable FindSelectableOnDown() => FindOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = eventData.moveDir == MoveDirection.Left ? FindSelectableOnLeft() : eventData.moveDir == MoveDirection.Right ? FindSelectableOnRight()
                : eventData.moveDir == MoveDirection.Up ? FindSelectableOnUp() : eventData.moveDir == MoveDirection.Down ? FindSelectableOnDown() : null;
            if (target != null && target.IsActive())
            {
                eventData.selectedObject = target.gameObject;
            }
        }

        // ---- pointer and selection events ----

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            m_PointerDown = true;
            Evaluate();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_PointerDown = false;
                Evaluate();
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_PointerInside = true;
            Evaluate();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_PointerInside = false;
            Evaluate();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
            Evaluate();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
            Evaluate();
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        void Press()
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Press();
            }
        }

        /// <summary>
        /// Only invokes the click event. Unity's Button also shows the Pressed state and fades back
        /// after fadeDuration.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        bool m_IsOn;
        [SerializeField]
        ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>
        /// Only sets the value and invokes the event. Unity's Toggle also fades its graphic in or
        /// out and lets a ToggleGroup switch other toggles off.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        float m_MinValue;
        [SerializeField]
        float m_MaxValue = 1f;
        [SerializeField]
        bool m_WholeNumbers;
        [SerializeField]
        protected float m_Value;
        [SerializeField]
        SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public virtual float value
        {
            get => m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                v = (float)Math.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(v);
            }
        }

        float Step => m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;

        /// <summary>
        /// Only Left and Right change the value, and Left always lowers it. This stub has no
        /// direction setting, so unlike Unity's Slider, a vertical or reversed slider never steps
        /// on Up or Down and never steps the other way.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            bool left = eventData.moveDir == MoveDirection.Left;
            if (IsActive() && IsInteractable() && (left || eventData.moveDir == MoveDirection.Right) && (left ? FindSelectableOnLeft() : FindSelectableOnRight()) == null)
            {
                Set(value + (left ? -Step : Step), true);
                return;
            }
            base.OnMove(eventData);
        }

        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();

        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [SerializeField]
        Direction m_Direction;
        [SerializeField]
        float m_Value;
        [SerializeField]
        ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        internal void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(v);
            }
        }

        bool Vertical => m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;

        bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        /// <summary>
        /// Steps only in Automatic mode. Unity's Scrollbar steps in any mode when no selectable
        /// lies in that direction, and sizes the step from its number of steps when that is set.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            bool horizontalMove = eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right;
            bool verticalMove = eventData.moveDir == MoveDirection.Up || eventData.moveDir == MoveDirection.Down;
            if (IsActive() && IsInteractable() && (Vertical ? verticalMove : horizontalMove) && navigation.mode == Navigation.Mode.Automatic)
            {
                float sign = eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Down ? -1f : 1f;
                Set(value + (Reversed ? -sign : sign) * 0.1f, true);
                return;
            }
            base.OnMove(eventData);
        }
    }
}
