// Placeholder for UnityEngine.Mesh (owned by the rendering stand-in; deleted at merge).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Color32[] colors32 { get; set; } = new Color32[0];
    }
}
