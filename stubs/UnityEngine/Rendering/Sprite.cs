// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with a pivot and a
// pixels-per-unit scale, and the local bounds that follow from them.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        public Vector4 border { get; internal set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                Vector2 center = (new Vector2(rect.width, rect.height) * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        public Vector2[] vertices
        {
            get
            {
                Bounds b = bounds;
                // Always a four-vertex quad over the bounds here, whereas Unity's default tight
                // mesh from Sprite.Create can follow the texture's alpha outline.
                return new[] { new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y) };
            }
        }

        public Vector2[] uv
        {
            get
            {
                float w = texture != null && texture.width > 0 ? texture.width : rect.width, h = texture != null && texture.height > 0 ? texture.height : rect.height;
                float x0 = rect.xMin / w, x1 = rect.xMax / w, y0 = rect.yMin / h, y1 = rect.yMax / h;
                return new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x0, y0), new Vector2(x1, y0) };
            }
        }

        public ushort[] triangles => new ushort[] { 0, 1, 3, 3, 2, 0 };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                name = texture != null ? texture.name : ""
            };
        }
    }
}
