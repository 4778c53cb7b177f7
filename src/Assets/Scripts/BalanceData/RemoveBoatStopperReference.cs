/*
 * On enable, removes the stopper component found on _boatStopper. Nothing changes if that
 * component isn't registered.
 */
using UnityEngine;

public class RemoveBoatStopperReference : MonoBehaviour
{
	public GameObject _boatStopper;

	public void OnEnable()
	{
        GameUtil.BoatStopperManager.RemoveStopper(_boatStopper.GetComponent<IBoatStopper>());
	}

    bool InputValid(GameObject value)
    {
        if(value.GetComponent<IBoatStopper>() != null) {
            return true;
        }

        return false;
    }
}
