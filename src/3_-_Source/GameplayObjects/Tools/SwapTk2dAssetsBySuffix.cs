/*
 * For each tk2dSprite on this object and its children, switches to the same collection's sprite
 * whose name is the current name plus _suffix. Sprites without such a match are left unchanged,
 * and the return value counts the switches.
 */
using UnityEngine;

public class SwapTk2dAssetsBySuffix : MonoBehaviour
{
    public string _suffix = "_suffix";

    public int SwapAssets()
    {
        int count = 0;
        var spritesToReplace = GetComponentsInChildren<tk2dSprite>();
        foreach (var sprite in spritesToReplace)
        {
            int spriteIndex = sprite.Collection.GetSpriteIdByName(sprite.CurrentSprite.name + _suffix);
            if (spriteIndex != -1)
            {
                sprite.SetSprite(spriteIndex);
                count++;
            }
        }
        return count;
    }
}
