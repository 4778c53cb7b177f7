/*
 * Bit-flag options for conversation searches, combined with bitwise OR.
 */
using UnityEngine;

/// <summary>
/// Flags makes combined values print as names, e.g. 3 prints as REMOVE_SPIRIT_CALL,
/// USE_ONLY_PROPERTIES.
/// </summary>
[System.Flags]
public enum CDSearchParameters
{
    NONE = 0,
    REMOVE_SPIRIT_CALL = 1 << 0,
    USE_ONLY_PROPERTIES = 1 << 1,
    IGNORE_HIERACHY_PRIORITY = 1 << 2,
    IGNORE_PRIORITY = 1 << 3,
}
