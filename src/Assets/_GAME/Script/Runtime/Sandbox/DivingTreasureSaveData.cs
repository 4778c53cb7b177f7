/*
 * Serializable struct for save data that holds a single integer loot index.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


[Serializable]
public struct DivingTreasureSaveData
{
    public int lootIndex;
}
