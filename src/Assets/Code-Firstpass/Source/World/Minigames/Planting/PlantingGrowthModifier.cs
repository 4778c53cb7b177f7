/*
 * Holds one factor that PlantingSaveData multiplies into a seed's growth rate.
 */
using System;

[Serializable]
public class PlantingGrowthModifier
{
    public float multiplier;

    public PlantingGrowthModifier(float aMultiplier)
    {
        multiplier = aMultiplier;
    }
}
