/*
 * Multiplies the boat's normal target speed by a factor while enabled. Factors from several
 * instances multiply together, so 0.5 and 2 cancel out. A forced speed bypasses them.
 */
using UnityEngine;

public class ChangeTravelSpeed : MonoBehaviour, IBoatSpeedModifier
{
    public float _boatSpeedModifier = 1f;

    float IBoatSpeedModifier.boatSpeedModifier
    {
        get { return _boatSpeedModifier; }
    }

    private void OnEnable()
    {
        if(GameUtil.BoatMovementManager) {
            GameUtil.BoatMovementManager.AddBoatSpeedModifier(this);
        }
    }

    private void OnDisable()
    {
        if(GameUtil.BoatMovementManager) {
            GameUtil.BoatMovementManager.RemoveBoatSpeedModifier(this);
        }
    }
}
