// Stand-in for Unity's Standard Assets image effect (UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration): renders nothing, keeps its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
        public Color vignetteColor = Color.black;
    }
}
