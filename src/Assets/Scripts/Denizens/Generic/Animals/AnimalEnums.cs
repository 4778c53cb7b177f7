/*
 * Identifies single animals by ID and groups them by kind.
 */
using UnityEngine;

public enum AnimalID
{
    NONE = 0,
    SHEEP_A2_SIDEB = 1,
    SHEEP_AR1_FIELD01 = 2,
    SHEEP_C4_BILLBOARDS = 3,
    SHEEP_B3_WINTERVILLAGE = 4,
    SHEEP_AL_LIGHTHOUSE = 5,
    SHEEP_B1_CANAL_CITY = 6,
    /// <summary>
    /// Each kind of animal starts at its own hundred: chickens at 100, cows at 200.
    /// </summary>
    CHICKEN_1 = 100,
    CHICKEN_2 = 101,
    CHICKEN_3 = 102,
    CHICKEN_4 = 103,
    CHICKEN_5 = 104,
    COW_1 = 200,
    COW_2 = 201,
}

/// <summary>
/// AnimalType starts at 1, so a default value of 0 matches no named kind.
/// </summary>
public enum AnimalType
{
    SHEEP = 1,
    CHICKEN = 2,
    COW = 3,
}
