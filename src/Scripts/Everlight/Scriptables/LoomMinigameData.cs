/*
 * Asset holding one loom material's settings: batch quantity, needle speed, zone size and
 * position, and the accuracy breakpoints that map a score to rewards.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LoomMinigameData", menuName = "Cylevo/Minigame/LoomMinigameData")]
public class LoomMinigameData : ScriptableObject
{
    [System.Serializable]
    public struct YieldBreakpoint
    {
        [Range(0.0f, 1.0f)]
        public float accuracy;
        public ItemCreator reward;
    }

    public int quantityRequired;

    public ValueRange needleSpeed;
    [Tooltip("Needle speed 0 to 1 over travel distance from 0 to 1. 1 being the max speed and the farthest the needle can travel respectively")]
    public AnimationCurve needleSpeedOverDistance;

    public float zoneWidth;
    public bool varyingPosition;
    [Range(0.0f, 1.0f)] public float zonePosition;
    public AnimationCurve zonePositionOverTime;

    public List<YieldBreakpoint> yields;

    /// <summary>
    /// Picks the breakpoint with the highest accuracy strictly below the given score, falling back
    /// to the first entry. With breakpoints 0.3, 0.6 and 0.9, a score of 0.75 picks 0.6, exactly
    /// 0.6 picks 0.3, and 0.2 picks the first entry. The list must not be empty.
    /// </summary>
    public List<ItemData> QueryYieldTable(float accuracy)
    {
        YieldBreakpoint bestBreakpoint = yields[0];
        float bestAccuracy = -1;

        foreach (YieldBreakpoint breakpoint in yields)
        {
            if (breakpoint.accuracy > bestAccuracy && breakpoint.accuracy < accuracy)
            {
                bestBreakpoint = breakpoint;
                bestAccuracy = breakpoint.accuracy;
            }
        }

        return bestBreakpoint.reward.GetItemDatas();
    }
}
