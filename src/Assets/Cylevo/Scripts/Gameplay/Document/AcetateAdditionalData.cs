/*
 * Extra data attached to an acetate item, holding its addressable sprite and its menu category.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/AcetateAdditionalData")]
public class AcetateAdditionalData : ScriptableObject
{
    public AssetReferenceSprite sprite;
    public Category category;
}
