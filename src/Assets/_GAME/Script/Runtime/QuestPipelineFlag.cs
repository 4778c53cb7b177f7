using UnityEngine;
using UnityEngine.Events;



public enum FlagState
{
    COMPLETE   = 0,
    ENABLED    = COMPLETE,
    INCOMPLETE = 10
}
