/*
 * Works like the single-point trigger, but checks whether the boat's reference point lies between
 * the x positions of two transforms, inclusive. On entry it turns the zone group on and the
 * outside group off, and on exit it reverses both.
 */
using UnityEngine;

public class ParallaxObjectTriggerZone : MonoBehaviour
{
    public Transform _triggerStart;
    public Transform _triggerEnd;
    public BoatPositionType _reference = BoatPositionType.MIDDLE;

    public GameObject[] _enabledInZone;
    public GameObject[] _enabledOutsideZone;

    bool _isInZone = false;

    public void Start()
    {
        ToggleTrigger(false);
    }

    public void Update()
    {
        // Unity's bool conversion on the boat makes a missing or destroyed boat skip the frame.
        if (GameUtil.BoatManager.CurrentBoat == false)
        {
            return;
        }
        GameObject boat = GameUtil.BoatManager.CurrentBoat.GetBoatPositionObject(_reference);

        if(ReferenceEquals(boat, null)) {
            return;
        }

        // If _triggerStart lies to the right of _triggerEnd, no x passes both tests, so the zone
        // never activates.
        bool isInZone = boat.transform.position.x >= _triggerStart.position.x && boat.transform.position.x <= _triggerEnd.position.x;
        if (!_isInZone && isInZone)
        {
            ToggleTrigger(true);
        }
        else if(_isInZone && !isInZone) {
            ToggleTrigger(false);
        }
    }

    /// <summary>
    /// Activates or deactivates game objects.
    /// </summary>
    /// <param name="isAfter"></param>
    private void ToggleTrigger(bool isAfter)
    {
        for(int i = 0; i < _enabledInZone.Length; i++)
        {
            _enabledInZone[i].SetActive(isAfter);
        }

        for(int i = 0; i < _enabledOutsideZone.Length; i++)
        {
            _enabledOutsideZone[i].SetActive(isAfter == false);
        }

        _isInZone = isAfter;
    }
}
