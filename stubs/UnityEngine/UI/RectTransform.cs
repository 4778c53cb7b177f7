// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform whose rectangle comes from its anchors,
// size delta and pivot within the parent's rectangle; anchoredPosition is kept in the local position.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        [SerializeField]
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField]
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        protected RectTransform()
        {
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), pr.y + pr.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set
            {
                Vector2 p = AnchorReference + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        void KeepAnchored(System.Action change)
        {
            Vector2 kept = anchoredPosition;
            change();
            anchoredPosition = kept;
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => KeepAnchored(() => m_AnchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => KeepAnchored(() => m_AnchorMax = value);
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => KeepAnchored(() => m_Pivot = value);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        /// <summary>
        /// A null array, or one with fewer than four elements, throws here. Unity's RectTransform
        /// logs an error and returns instead.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            Vector2 s = m_SizeDelta;
            if (axis == Axis.Horizontal)
            {
                s.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            }
            else
            {
                s.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            }
            m_SizeDelta = s;
        }
    }

    [System.Flags]
    public enum DrivenTransformProperties
    {
        AnchoredPosition = 6,
        Anchors = 1920,
        SizeDelta = 12288,
        Pivot = 49152,
        Scale = 7340032
    }

    // Only the editor uses what a tracker records (which properties are read-only in the inspector).
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}
