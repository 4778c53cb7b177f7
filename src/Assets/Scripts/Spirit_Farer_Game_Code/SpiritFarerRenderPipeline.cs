using UnityEngine;

namespace SpiritFarerRenderPipeline
{
    // The game's render pipeline: renders a camera on demand, inside another camera's rendering.
    public static class SpiritFarerRenderPipeline
    {
        public static void ContextualRender(Camera camera)
        {
            if (camera != null)
            {
                camera.Render();
            }
        }
    }
}
