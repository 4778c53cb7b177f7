/*
 * While enabled, sets the schedule modifier to _timePerHour over _newTimePerHour, so 24 over 3
 * gives 8; disabling can restore 1.
 */
using UnityEngine;

public class ChangeCurrentTimePerHour : MonoBehaviour
{
    [Range(0.1f, 9999999)]
    public float _newTimePerHour = 3;
    public bool _resetTimeModifierOnDisable = true;

    void OnEnable()
    {
        GameUtil.DayScheduleManager.modifier = GameUtil.DayScheduleManager._timePerHour / _newTimePerHour;
    }

    void OnDisable()
    {
        if (_resetTimeModifierOnDisable)
        {
            GameUtil.DayScheduleManager.modifier = 1.0f; 
        }
    }
}
