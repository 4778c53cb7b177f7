/*
 * Applies a mood buff change to a spirit on each enable. When _resetOnDisable is set, it applies
 * the opposite change type on disable; change types other than ADD and REMOVE are not reversed.
 */
using UnityEngine;

public class MoodBuffOnEnable : MonoBehaviour
{
    public SpiritType _spiritType;
    public MoodChange _moodChange;
    [Tooltip("Does the opposite operation on disable when true")]
    public bool _resetOnDisable;

    private bool ResetActiveWarning(bool resetOnDisable)
    {
        // Returns false only when a buff is set, that buff removes itself after a time, and
        // resetOnDisable is true.
        return !((_moodChange.moodBuff != null && _moodChange.moodBuff._removeAfterTime) && resetOnDisable);
    }

    public void OnEnable()
    {
        SpiritsStateManager.GetInstance().ChangeMoodBuff(_spiritType, _moodChange.moodBuff, _moodChange.changeType);
    }

    public void OnDisable()
    {
        if (_resetOnDisable)
        {
            switch (_moodChange.changeType)
            {
                case MoodChangeType.ADD:
                    {
                        SpiritsStateManager.GetInstance().ChangeMoodBuff(_spiritType, _moodChange.moodBuff, MoodChangeType.REMOVE);
                        break;
                    }
                case MoodChangeType.REMOVE:
                    {
                        SpiritsStateManager.GetInstance().ChangeMoodBuff(_spiritType, _moodChange.moodBuff, MoodChangeType.ADD);
                        break;
                    }
            }
        }
    }
}
