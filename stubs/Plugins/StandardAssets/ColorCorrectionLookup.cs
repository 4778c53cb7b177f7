// Stand-in for Unity's Standard Assets image effect (UnityStandardAssets.ImageEffects.ColorCorrectionLookup): renders nothing,
// so no lookup texture is ever converted and there is no cache to clear.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionLookup : MonoBehaviour
    {
        public void ClearLutCache()
        {
        }
    }
}
