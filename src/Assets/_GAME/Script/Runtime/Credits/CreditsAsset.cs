using System.Collections.Generic;
using UnityEngine;

// Credit sections kept in an asset, shared by credit segments.
[CreateAssetMenu(fileName = "Credits", menuName = "Cylevo/UI/Credits")]
public class CreditsAsset : ScriptableObject
{
    public List<CreditSection> _credits = new List<CreditSection>();
}
