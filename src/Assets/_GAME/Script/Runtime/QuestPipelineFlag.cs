using UnityEngine;
using UnityEngine.Events;



public enum FlagState
{
    COMPLETE   = 0,
    INCOMPLETE = 10
}
