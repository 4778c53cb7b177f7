/*
 * Tuning asset for the smelter, made from the editor's asset menu. It sets the ingot a melt gives
 * and its coal cost, the 0..1 heat band for melting, the progress rates per game hour, and the
 * bellows heat gain and loss.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SmelterMinigameData", menuName = "Cylevo/Item/SmelterMinigameData", order = 1)]
public class SmelterMinigameData : ScriptableObject
{
    [Tooltip("The ingot given for each ore melted")]
    public ItemData ingotForged;
    [Tooltip("Coal used up by one melt")]
    public int coalConsumed = 1;
    [Tooltip("The heat (0-1) within which the ore melts")]
    public ValueRange forgingHeatRange;
    /// <summary>
    /// SmelterTransformation.Simulate adds delta × timeScale × this rate to progress, and the melt
    /// completes at 1.
    /// </summary>
    [Tooltip("Melting progress gained per game hour while in the forging range")]
    public float meltingRate = 1f;
    [Tooltip("Melting progress lost per game hour while below the forging range")]
    public float coolingRate = 0.5f;
    /// <summary>
    /// Added once per pump press, on the same 0..1 scale as forgingHeatRange.
    /// </summary>
    [Tooltip("Heat added by each pump of the bellows")]
    public float bellowsHeatGainRate = 0.1f;
    [Tooltip("Heat lost per second")]
    public float bellowsHeatLossRate = 0.05f;
    [Tooltip("Seconds above the forging range before the smelter melts down")]
    public float timeBeforeMeltdown = 3f;
}
