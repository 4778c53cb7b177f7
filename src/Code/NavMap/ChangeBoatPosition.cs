/*
 * Moves the boat on the nav map to the map-space position of _target and resets navigation. By
 * default this runs once: in Awake if a nav map is already registered, otherwise when one
 * registers later. With _changeBoatPositionOnEnable set, it runs on every enable instead.
 */
using UnityEngine;

public class ChangeBoatPosition : MonoBehaviour
{
    public Transform _target;
    public bool _changeBoatPositionOnEnable;

    void Awake()
    {
        if (!_changeBoatPositionOnEnable)
        {
            if (GameUtil.NavSystem._navMap == null)
            {
                GameUtil.NavSystem.RegisteredNavMap += UpdateBoatPosition;
            }
            else
            {    
                UpdateBoatPosition();
            }
        }
    }

    void OnDestroy()
    {
        if (!_changeBoatPositionOnEnable)
        {
            GameUtil.NavSystem.RegisteredNavMap -= UpdateBoatPosition;
        }
    }

    void OnEnable()
    {
        if (_changeBoatPositionOnEnable)
        {
            UpdateBoatPosition();
        }
    }

    private void UpdateBoatPosition()
    {
        var mapPosition = GameUtil.NavSystem.ConvertWorldPositionToMapSpace(_target.transform.position);
        GameUtil.NavSystem.UpdateBoatPosition(mapPosition);
        GameUtil.NavSystem.ResetNavigation();
    }
}
