// Stand-in for UnityEngine.Camera, Screen and QualitySettings (Unity engine): camera settings kept,
// and the real world/viewport/screen conversions through the camera's view and projection matrices.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPostRender;

        Matrix4x4? m_Projection;
        float? m_Aspect;

        public static Camera[] allCameras => FindObjectsOfType<Camera>().OrderBy(c => c.depth).ToArray();

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public int cullingMask { get; set; } = -1;

        public int eventMask { get; set; } = -1;

        public ulong overrideSceneCullingMask { get; set; }

        public OpaqueSortMode opaqueSortMode { get; set; }

        public RenderTexture targetTexture { get; set; }

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public int scaledPixelWidth => Mathf.RoundToInt(pixelRect.width);

        public int scaledPixelHeight => Mathf.RoundToInt(pixelRect.height);

        public float aspect
        {
            get => m_Aspect ?? (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f);
            set => m_Aspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue)
                {
                    return m_Projection.Value;
                }
                // The projection is always orthographic, built from orthographicSize and aspect;
                // fieldOfView is kept but never read, whereas Unity builds a perspective
                // projection for a camera that is not orthographic.
                float h = orthographicSize, w = h * aspect, n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = Matrix4x4.identity;
                m.m00 = 1f / w;
                m.m11 = 1f / h;
                m.m22 = -2f / (f - n);
                m.m23 = -(f + n) / (f - n);
                return m;
            }
            set => m_Projection = value;
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(c);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 inverse = projectionMatrix.inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 near = inverse.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = inverse.MultiplyPoint(new Vector3(x, y, 1f));
            float t = Mathf.Approximately(far.z, near.z) ? 0f : (-position.z - near.z) / (far.z - near.z);
            Vector3 c = Vector3.LerpUnclamped(near, far, t);
            c.z = -position.z;
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(c);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return ViewportToWorldPoint(new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z));
        }

        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera's view into its target.
        /// </summary>
        public void Render()
        {
        }

        public bool TryGetCullingParameters(out ScriptableCullingParameters cullingParameters)
        {
            // Hands back default parameters and true, whereas Unity fills them from the camera and
            // returns false when the camera cannot be culled.
            cullingParameters = default;
            return true;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public static class Screen
    {
        static Screen()
        {
            EngineHost.Reseted += () => SetResolution(1920, 1080, true);
        }

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        /// <summary>
        /// Lists only the current size, where Unity lists every resolution the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed at Linear, whereas Unity reports the colour space set for the project.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;

        public static int vSyncCount { get; set; } = 1;

        public static int masterTextureLimit { get; set; }

        public static bool streamingMipmapsActive { get; set; }

        public static float streamingMipmapsMemoryBudget { get; set; } = 512f;

        public static RenderPipelineAsset renderPipeline { get; set; }
    }
}
