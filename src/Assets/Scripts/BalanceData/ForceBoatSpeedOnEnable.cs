/*
 * While enabled, pushes the boat toward this speed. When several are active, the highest forced
 * speed is used.
 */
using UnityEngine;

public class ForceBoatSpeedOnEnable : MonoBehaviour
{
    public BalanceDataProperty _forceSpeed;

    void OnEnable()
    {
        GameUtil.BoatMovementManager.AddForcedBoatSpeed(_forceSpeed);
    }

    void OnDisable()
    {
        GameUtil.BoatMovementManager.RemoveForcedBoatSpeed(_forceSpeed);
    }
}
