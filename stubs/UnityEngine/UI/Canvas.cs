// Stand-in for UnityEngine.Canvas and CanvasGroup (Unity engine): the values UI code sets on them; nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        [SerializeField]
        Camera m_Camera;

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }
    }
}
