/*
 * Serializable struct that groups a scene Transform, an optional CreditsAsset reference and a list
 * of CreditSection entries.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;

[System.Serializable]
public struct CreditSegment
{
    public Transform _creditHolder;
    public CreditsAsset _useAssetInstead;
    public List<CreditSection> _credits;
}
