// An upgrade that clears a blocker in the boat's way; bought once its flag is set.
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatBlockerUpgradeData", order = 1)]
public class BoatBlockerUpgradeData : BaseUpgradeData
{
    public LocalizedString description;

    public bool purchased
    {
        get { return GameFlagManager.GetInstance().HasFlag(flagToSet); }
    }
}
