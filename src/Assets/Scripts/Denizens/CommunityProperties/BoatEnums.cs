using UnityEngine;

public enum BoatType
{
    /// <summary>
    /// Zero is UNDEFINED, the default of an unset field.
    /// </summary>
    UNDEFINED = 00,
    TINY = 10,
    STARTUP = 20, // First home - 
    LARGE = 30, // A Bit Bigger than Startup - excludes Forge
    HUGE = 40,
    HUGER = 50, // This one has everything - Should be the first Flowerbed - The one that starts to wither at the end of the game
    HUGER_01 = 60,
    HUGER_02 = 70,
    HUGER_03 = 80,
    HUGER_04 = 90,
}

public enum BoatPositionType
{
    BACK = 00,
    MIDDLE = 10,
    FRONT = 20,
    CONSTRUCTIBLE_BOT_LEFT = 30,
    CONSTRUCTIBLE_TOP_RIGHT = 40,
}

public enum BoatStatus
{
    /// <summary>
    /// No member is zero, so a default BoatStatus is neither STOPPED nor MOVING.
    /// </summary>
    STOPPED = 01,
    MOVING = 02,
}

public enum BuildingType
{
    NONE = 00,
    NORMAL = 10,
    TEMP_HOUSING = 20,
}
