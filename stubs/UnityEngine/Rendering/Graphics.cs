// Stand-in for UnityEngine.Graphics, GL, Gizmos, GUI, ColorUtility and Gradient (Unity engine): drawing
// calls do nothing, but a texture blitted or copied into a render texture is copied; colour conversion and
// gradient evaluation are real.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            CopyTexture(source, dest);
        }

        /// <summary>
        /// Does nothing, where Unity draws source through the material's shader into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }

        // A texture's pixels copied into a render texture, sampled to its size.
        public static void CopyTexture(Texture src, Texture dst)
        {
            // Any other pair of textures is left untouched, whereas Unity also copies between
            // other texture types.
            if (src is Texture2D texture && dst is RenderTexture target)
            {
                Color32[] pixels = target.Pixels;
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = texture.GetPixel(i % target.width * texture.width / target.width, i / target.width * texture.height / target.height);
                }
            }
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer.Execute();
    }

    /// <summary>
    /// Every GL and Gizmos drawing method has an empty body, so nothing is drawn as it would be in
    /// Unity.
    /// </summary>
    public static class GL
    {
        public const int LINES = 1;

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public int fontSize { get; set; }

        public TextAnchor alignment { get; set; }
    }

    public struct FrameTiming
    {
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }
    }
}
