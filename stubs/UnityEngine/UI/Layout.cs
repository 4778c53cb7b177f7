// Stand-in for UnityEngine.UI's layout components, ScrollRect and GraphicRaycaster, and UnityEngine.RectOffset
// (Unity UI): layout values are kept (no automatic layout); scrolling moves the content; raycasts hit graphic rects.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField]
        int m_Left, m_Right, m_Top, m_Bottom;

        public int left
        {
            get => m_Left;
            set => m_Left = value;
        }

        public int right
        {
            get => m_Right;
            set => m_Right = value;
        }

        public int top
        {
            get => m_Top;
            set => m_Top = value;
        }

        public int bottom
        {
            get => m_Bottom;
            set => m_Bottom = value;
        }
    }
}

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing, unlike Unity, which recalculates and applies the layout of this root and
        /// its children at once. Here, sizes and positions change only when they are set directly.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        float m_MinWidth = -1f;

        public virtual float minWidth
        {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();
        [SerializeField]
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set => m_ChildAlignment = value;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField]
        Constraint m_Constraint;
        [SerializeField]
        int m_ConstraintCount = 2;

        public Constraint constraint
        {
            get => m_Constraint;
            set => m_Constraint = value;
        }

        public int constraintCount
        {
            get => m_ConstraintCount;
            set => m_ConstraintCount = Mathf.Max(1, value);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        RectTransform m_Content;
        [SerializeField]
        RectTransform m_Viewport;
        [SerializeField]
        Scrollbar m_VerticalScrollbar;
        [SerializeField]
        float m_ScrollSensitivity = 1f;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        /// <summary>
        /// Only stored. This ScrollRect takes no scroll-wheel or drag input, whereas Unity's scales
        /// scroll deltas by this value. Here the content moves only through the vertical
        /// scrollbar's value.
        /// </summary>
        public float scrollSensitivity
        {
            get => m_ScrollSensitivity;
            set => m_ScrollSensitivity = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVertical);
                m_VerticalScrollbar = value;
                if (isActiveAndEnabled)
                {
                    m_VerticalScrollbar?.onValueChanged.AddListener(SetVertical);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_VerticalScrollbar?.onValueChanged.AddListener(SetVertical);
        }

        protected override void OnDisable()
        {
            m_VerticalScrollbar?.onValueChanged.RemoveListener(SetVertical);
            base.OnDisable();
        }

        void SetVertical(float value) => SetNormalizedPosition(value, 1);

        RectTransform View => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // The content's extent on one axis, in the viewport's local space.
        void ContentRange(int axis, out float min, out float max)
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            min = float.PositiveInfinity;
            max = float.NegativeInfinity;
            foreach (Vector3 c in corners)
            {
                Vector3 local = View.InverseTransformPoint(c);
                float v = axis == 0 ? local.x : local.y;
                min = Mathf.Min(min, v);
                max = Mathf.Max(max, v);
            }
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            ContentRange(axis, out float min, out float max);
            Rect view = View.rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float hidden = (max - min) - (axis == 0 ? view.width : view.height);
            float delta = viewMin - value * hidden - min;
            if (Mathf.Abs(delta) > 0.01f)
            {
                Vector3 world = View.TransformVector(axis == 0 ? new Vector3(delta, 0f, 0f) : new Vector3(0f, delta, 0f));
                m_Content.localPosition += m_Content.parent != null ? m_Content.parent.InverseTransformVector(world) : world;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        // Screen-space overlay: a graphic's world rectangle is in screen pixels.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Hits are appended in hierarchy order, with depth set to that index, and no mask or
            // other raycast filter is checked. Unity's GraphicRaycaster uses each graphic's render
            // depth, applies those filters and sorts the hits with the topmost first.
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null)
                {
                    continue;
                }
                g.rectTransform.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
                {
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = i });
                }
            }
        }
    }
}
