/*
 * Holds while the agenda's spirit is currently in exactly the mood set in _moodState;
 * UpdateCondition keeps no state.
 */
using UnityEngine;

public class MoodAgendaCondition : MonoBehaviour, IAgendaCondition
{
    public MoodState _moodState = MoodState.MOOD_CONTENT;
    
    public bool IsConditionMet(Agenda agenda)
    {
        var moodState = SpiritsStateManager.GetInstance().GetSpiritMoodState(agenda._spiritType);

        return moodState == _moodState;
    }

    public void UpdateCondition()
    {
    }
}
