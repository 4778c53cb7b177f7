// Stand-in for UnityEngine.Texture, Texture2D, Texture3D and RenderTexture (Unity engine): sizes and
// settings kept; Texture2D/3D keep their pixels in memory, a RenderTexture those copied into it; other GPU work
// (ReadPixels, Create) does nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
        ARGBHalf = 2,
        BGRA32 = 20,
        R8 = 16
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public enum RenderTextureMemoryless
    {
        None = 0
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public int width => m_Width;

        public int height => m_Height;

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public int anisoLevel { get; set; } = 1;

        public float mipMapBias { get; set; }

        public virtual TextureDimension dimension => TextureDimension.Tex2D;

        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        readonly TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? Color.clear : m_Pixels[Index(x, y)];

        /// <summary>
        /// Writes outside the texture are dropped in this stub, while Unity clamps or repeats such
        /// coordinates according to wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public Color[] GetPixels() => (Color[])m_Pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("SetPixels: array size is too small for the texture");
            }
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("SetPixels32: array size is too small for the texture");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        /// <summary>
        /// Uploads nothing: pixel changes show at once in GetPixel here, whereas in Unity they
        /// reach the GPU only after Apply.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Copies nothing, not even the pixels a RenderTexture holds, unlike Unity, which reads the
        /// active render target into this texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        int BytesPerPixel => m_Format == TextureFormat.Alpha8 ? 1 : m_Format == TextureFormat.RGB24 ? 3 : 4;

        /// <summary>
        /// Holds only the top level of pixels, whereas Unity's raw data for a texture made with a
        /// mip chain also includes every mip level; LoadRawTextureData below expects the same
        /// single level.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            int n = BytesPerPixel;
            var data = new byte[m_Pixels.Length * n];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                byte[] px = m_Format == TextureFormat.Alpha8 ? new[] { c.a } : m_Format == TextureFormat.RGB24 ? new[] { c.r, c.g, c.b }
                    : m_Format == TextureFormat.ARGB32 ? new[] { c.a, c.r, c.g, c.b } : new[] { c.r, c.g, c.b, c.a };
                Array.Copy(px, 0, data, i * n, n);
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int n = BytesPerPixel;
            if (data == null || data.Length < m_Pixels.Length * n)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * n;
                m_Pixels[i] = m_Format == TextureFormat.Alpha8 ? new Color32(255, 255, 255, data[o])
                    : m_Format == TextureFormat.RGB24 ? new Color32(data[o], data[o + 1], data[o + 2], 255)
                    : m_Format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o])
                    : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }

        // Not a PNG: the stand-in's own form, "PIX1", width, height, then RGBA32 pixels, which LoadImage reads back.
        public byte[] EncodeToPNG()
        {
            var data = new byte[12 + m_Pixels.Length * 4];
            new byte[] { (byte)'P', (byte)'I', (byte)'X', (byte)'1' }.CopyTo(data, 0);
            BitConverter.GetBytes(m_Width).CopyTo(data, 4);
            BitConverter.GetBytes(m_Height).CopyTo(data, 8);
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                data[12 + i * 4] = c.r;
                data[13 + i * 4] = c.g;
                data[14 + i * 4] = c.b;
                data[15 + i * 4] = c.a;
            }
            return data;
        }

        /// <summary>
        /// Accepts only the form EncodeToPNG writes and returns false for real PNG or JPG data,
        /// which Unity decodes.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 12 || data[0] != 'P' || data[1] != 'I' || data[2] != 'X' || data[3] != '1')
            {
                return false;
            }
            int w = BitConverter.ToInt32(data, 4), h = BitConverter.ToInt32(data, 8);
            if (data.Length < 12 + w * h * 4)
            {
                return false;
            }
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = new Color32(data[12 + i * 4], data[13 + i * 4], data[14 + i * 4], data[15 + i * 4]);
            }
            return true;
        }
    }

    public sealed class Texture3D : Texture
    {
        Color[] m_Pixels;

        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            m_Pixels = new Color[width * height * depth];
        }

        public int depth { get; }

        public override TextureDimension dimension => TextureDimension.Tex3D;

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("SetPixels: array size is too small for the texture");
            }
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void Apply()
        {
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            sRGB = true;
            enableRandomWrite = false;
        }

        public int width { get; set; }

        public int height { get; set; }

        public RenderTextureFormat colorFormat { get; set; }

        public int depthBufferBits { get; set; }

        public int msaaSamples { get; set; }

        public bool sRGB { get; set; }

        public bool enableRandomWrite { get; set; }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        // The pixels a texture blitted or copied into it left (cameras draw nothing into it), which a GPU read-back returns.
        internal Color32[] m_Pixels;

        internal Color32[] Pixels => m_Pixels ?? (m_Pixels = new Color32[m_Width * m_Height]);

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(new RenderTextureDescriptor(width, height, format, depth))
        {
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            m_Width = desc.width;
            m_Height = desc.height;
            depth = desc.depthBufferBits;
            format = desc.colorFormat;
            antiAliasing = desc.msaaSamples;
            sRGB = desc.sRGB;
            enableRandomWrite = desc.enableRandomWrite;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; }

        public bool sRGB { get; }

        public bool enableRandomWrite { get; set; }

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public bool useDynamicScale { get; set; }

        public bool bindTextureMS { get; set; }

        public RenderTextureMemoryless memorylessMode { get; set; }

        public bool isPowerOfTwo => m_Width > 0 && m_Height > 0 && (m_Width & (m_Width - 1)) == 0 && (m_Height & (m_Height - 1)) == 0;

        /// <summary>
        /// Allocates nothing and reports success, and Release frees nothing, unlike Unity, where
        /// these create and free the GPU resource.
        /// </summary>
        public bool Create() => true;

        public void Release()
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => GetTemporary(new RenderTextureDescriptor(width, height, format, depthBuffer) { sRGB = readWrite != RenderTextureReadWrite.Linear });

        /// <summary>
        /// Reuse here matches only width, height, depth and format, ignoring fields such as sRGB
        /// and msaaSamples that Unity also requires to match.
        /// </summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            RenderTexture rt = s_Pool.Find(t => t != null && t.m_Width == desc.width && t.m_Height == desc.height && t.depth == desc.depthBufferBits && t.format == desc.colorFormat);
            if (rt != null)
            {
                s_Pool.Remove(rt);
                return rt;
            }
            return new RenderTexture(desc);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_Pool.Contains(temp))
            {
                s_Pool.Add(temp);
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        Tex2D = 2,
        Tex3D = 3
    }
}
