// Placeholders for rendering types the UI stand-in refers to (owned by the rendering stand-in; deleted at merge).
namespace UnityEngine
{
    public class Camera : Behaviour {}
    public class Sprite : Object { public Rect rect => default; }
    public class Font : Object {}
}
