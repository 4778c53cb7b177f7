// A blueprint upgrade: buying it teaches the listed buildings and knowledges.
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BlueprintUpgradeData", order = 1)]
public class BlueprintUpgradeData : BaseUpgradeData
{
    public List<BoatComponentData> buildings = new List<BoatComponentData>();
    public List<Knowledge> knowledges = new List<Knowledge>();
}
