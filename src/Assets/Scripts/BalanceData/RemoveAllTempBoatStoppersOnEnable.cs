/*
 * Each enable clears every stopper whose IsTemp returns true.
 */
using UnityEngine;

public class RemoveAllTempBoatStoppersOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        GameUtil.BoatStopperManager.RemoveAllTempBoatStoppers();
    }
}
