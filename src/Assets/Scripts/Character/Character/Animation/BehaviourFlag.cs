/// <summary>
/// Used to change idle timers and for others to check character's state
/// </summary>
public enum BehaviourFlag
{
    /// <summary>
    /// Each member is a separate bit, so states can be combined; without Flags, ToString prints
    /// combinations as numbers.
    /// </summary>
    CONVERSATION = 1 << 0,
    CONVERSATION_CAT = 1 << 1,
    HUG = 1 << 2,
    HUG_CAT = 1 << 3,
    TRADE = 1 << 4,
    PAY_ATTENTION = 1 << 5,
    WELCOME = 1 << 6,
    ACQUIRE_ABILITY = 1 << 7,
    EAT = 1 << 8,
    INFINITE_HUG = 1 << 9,
    ON_LADDER = 1 << 10,
    ON_CABLECAR = 1 << 11,
    GROW = 1 << 12,
    TRADE_FEED = 1 << 13,
    CARRY = 1 << 14,
    PET = 1 << 15,
    INVISIBLE_INTRO = 1 << 16,
    WAKE_UP = 1 << 17,
    LEVITATE = 1 << 18,
    SIT = 1 << 19,
    MIGHT_BOUNCE_SOON = 1 << 20,
    EMERGENCY_LERP = 1 << 21
}
