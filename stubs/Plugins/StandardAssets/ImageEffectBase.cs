// Stand-in for Unity's Standard Assets (UnityStandardAssets.ImageEffects.ImageEffectBase): the base of a shader-driven
// image effect; makes its material from its shader when first asked.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;

        Material m_Material;

        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                }
                return m_Material;
            }
        }
    }
}
