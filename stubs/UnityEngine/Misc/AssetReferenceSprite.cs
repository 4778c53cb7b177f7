// Stand-in for UnityEngine.AddressableAssets.AssetReferenceSprite (Addressables package): a reference
// to a sprite registered with Resources.Register under its address. Needs UnityEngine.Sprite (rendering).
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid)
            : base(guid)
        {
        }
    }
}
