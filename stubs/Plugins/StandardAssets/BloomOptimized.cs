// Stand-in for Unity's Standard Assets image effect (UnityStandardAssets.ImageEffects.BloomOptimized): renders nothing, keeps its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
        public float threshold = 0.25f;
        public float intensity = 0.75f;
        public float blurSize = 1f;
    }
}
