/*
 * Switches two groups of objects when the boat's chosen reference point crosses the trigger's x
 * position. Moving past it to the right enables the after group and disables the before group;
 * moving back to or left of it does the reverse. Start forces the before state, and after that
 * ToggleTrigger runs only on a crossing, so objects are not reset every frame.
 */
using UnityEngine;

public class ParallaxObjectTrigger : MonoBehaviour
{
    public Transform _triggerPoint;
    public BoatPositionType _reference = BoatPositionType.MIDDLE;

    public GameObject[] enabledAfterTriggerPoint;
    public GameObject[] enabledBeforeTriggerPoint;

    bool _isAfter = false;

    public void Start()
    {
        ToggleTrigger(false);
    }

    public void Update()
    {
        GameObject boat = GameUtil.BoatManager.CurrentBoat.GetBoatPositionObject(_reference);

        if(ReferenceEquals(boat, null)) {
            return;
        }

        if (!_isAfter && boat.transform.position.x > _triggerPoint.position.x)
        {
            ToggleTrigger(true);
        }
        else if(_isAfter && boat.transform.position.x <= _triggerPoint.position.x) {
            ToggleTrigger(false);
        }
    }

    /// <summary>
    /// Activates or deactivates game objects.
    /// </summary>
    /// <param name="isAfter"></param>
    private void ToggleTrigger(bool isAfter)
    {
        for(int i = 0; i < enabledAfterTriggerPoint.Length; i++)
        {
            enabledAfterTriggerPoint[i].SetActive(isAfter);
        }

        for(int i = 0; i < enabledBeforeTriggerPoint.Length; i++)
        {
            enabledBeforeTriggerPoint[i].SetActive(isAfter == false);
        }

        _isAfter = isAfter;
    }
}
