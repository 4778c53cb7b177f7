/*
 * Lets an agenda entry stay chosen only for _maxTimeToStayInAgendaEntry seconds of game time after
 * the enclosing entry's Started event; UpdateCondition clears the clock.
 */
using UnityEngine;

public class TimerAgendaCondition : MonoBehaviour, IAgendaCondition
{
    public float _maxTimeToStayInAgendaEntry = 2;
    
    private BaseAgendaEntry _entry;
    private float _timePassed;
    private float _timeStarted;
    
    private void Awake()
    {
        _entry = GetComponentInParent<BaseAgendaEntry>();
    }

    private void OnEnable()
    {
        if (_entry != null)
        {
            _entry.Started += EntryStarted;
        }
    }

    private void OnDisable()
    {
        if (_entry != null)
        {
            _entry.Started -= EntryStarted;
        }
    }

    private void EntryStarted(BaseAgendaEntry entry)
    {
        _timeStarted = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
    }

    public bool IsConditionMet(Agenda agenda)
    {
        if (_entry != null && _entry.isActive == true)
        {
            _timePassed = GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - _timeStarted;
        }
        else
        {
            // While the entry is inactive, the elapsed time is zero, so the check passes.
            _timePassed = 0;
        }

        // A zero start time reads as not yet started and passes. Otherwise, with the default of 2,
        // a start at 10 passes until 12 and fails from 12 on.
        if (_timeStarted == 0 || (_timeStarted != 0 && _timePassed < _maxTimeToStayInAgendaEntry))
        {
            return true;
        }

        return false;
    }

    public void UpdateCondition()
    {
        _timePassed = 0;
        _timeStarted = 0;
    }
}
