// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image, Text, Mask and UnityEngine.CanvasRenderer
// (Unity UI): the values set on them are kept and handed back; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public Color GetColor() => m_Color;

        public void SetColor(Color color) => m_Color = color;
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        Color m_Color = Color.white;
        [SerializeField]
        bool m_RaycastTarget = true;
        CanvasRenderer m_CanvasRenderer;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => m_CanvasRenderer ? m_CanvasRenderer : (m_CanvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>());

        // No tween: the faded-to colour is applied at once.
        internal void CrossFadeColor(Color target)
        {
            canvasRenderer.SetColor(target);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        Sprite m_Sprite;
        internal Sprite m_OverrideSprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        /// <summary>
        /// Uses the sprite's rect size in pixels as it is. Unity's Image divides that size by its
        /// pixels-per-unit ratio (the sprite's ratio against the canvas reference), so the two give
        /// the same size only when that ratio is 1.
        /// </summary>
        public virtual void SetNativeSize()
        {
            Sprite shown = m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
            if (shown != null && rectTransform != null)
            {
                rectTransform.anchorMax = rectTransform.anchorMin;
                rectTransform.sizeDelta = shown.rect.size;
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        [SerializeField]
        Font m_Font;
        [SerializeField]
        int m_FontSize = 14;

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
    }
}
