/*
 * Two-valued flag enum: COMPLETE, ENABLED and HAS_FLAG all equal 0, while INCOMPLETE and DISABLED
 * equal 10.
 */
using UnityEngine;
using UnityEngine.Events;



public enum FlagState
{
    COMPLETE   = 0,
    ENABLED    = COMPLETE,
    HAS_FLAG   = COMPLETE,
    INCOMPLETE = 10,
    DISABLED   = INCOMPLETE
}
