/*
 * Asset listing transformations, each pairing an input item stack with a creator for the output
 * and a game-time wait range.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class NPCDummyTransformation
{
    public ItemStack itemIn;
    public ItemCreator itemCreated;
    public ValueRange gameTimeWait;
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Spirit/NPCMinigameTransformationTable", order = 1)]
public class NPCMinigameTransformationTable : ScriptableObject
{
    public List<NPCDummyTransformation> _table;
}
