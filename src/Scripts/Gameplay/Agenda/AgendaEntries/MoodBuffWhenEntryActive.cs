/*
 * Applies _moodBuff to a set of passenger spirits while the parent agenda entry runs, and removes
 * it afterwards. OnEnable takes the set from the inspector list, the agenda's own spirit, or all
 * current spirits. Adding follows Started, or arrival when _mustBeAtTargetPosition is set; removal
 * follows Ended or leaving. Timed buffs, those with _removeAfterTime, are left to expire unless
 * _forceRemoveTimedBuffsWhenEntryInactive is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoodBuffWhenEntryActive : MonoBehaviour
{
    public bool _onlyGiveToActiveSpirit;
    [Tooltip("Will give mood buff to all sprits on board, except spirit from the Agenda")]
    public bool _giveToAllPassengerSpirits;
    public bool _excludeActiveSpirit = true;
    public List<SpiritType> _spirits = new List<SpiritType>();
    public bool _mustBeAtTargetPosition = true;
    public MoodBuffData _moodBuff;
    public bool _forceRemoveTimedBuffsWhenEntryInactive;
    
    private BaseAgendaEntry _entry;
    
    private void Awake()
    {
        _entry = GetComponentInParent<BaseAgendaEntry>();
    }
    
    private void OnEnable()
    {
        if (_entry != null)
        {
            _entry.Started += EntryStarted;
            _entry.IsAtPosition += EntryAtPosition;
            _entry.LeftPosition += LeftPosition;
            _entry.Ended += EntryEnded;

            if (_onlyGiveToActiveSpirit && _entry.agenda != null)
            {
                // Replaces the inspector list; this choice wins over _giveToAllPassengerSpirits.
                _spirits = new List<SpiritType>() {_entry.agenda._spiritType};                
            }
            else if (_giveToAllPassengerSpirits)
            {
                _spirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
            }

            if (_forceRemoveTimedBuffsWhenEntryInactive || !_moodBuff._removeAfterTime)
            {
                // Clears any leftover copy of a removable buff before the entry state is replayed.
                ChangeSpiritMoodBuffs(MoodChangeType.REMOVE);
            }


            if (_entry.isActive)
            {
                EntryStarted(_entry);
            }
        }
    }

    private void Start()
    {
        // Fills the list later if the agenda was not yet known in OnEnable.
        if (_onlyGiveToActiveSpirit && _entry.agenda != null && _spirits.Count == 0)
        {
            _spirits = new List<SpiritType>() {_entry.agenda._spiritType};
        }
    }

    private void OnDisable()
    {
        if (_entry != null)
        {
            _entry.Started -= EntryStarted;
            _entry.IsAtPosition -= EntryAtPosition;
            _entry.LeftPosition -= LeftPosition;
            _entry.Ended -= EntryEnded;
            
            // Disabling strips removable buffs so they do not outlive the subscription.
            if (_forceRemoveTimedBuffsWhenEntryInactive || !_moodBuff._removeAfterTime)
            {
                ChangeSpiritMoodBuffs(MoodChangeType.REMOVE);
            }
        }
    }

    public void ChangeSpiritMoodBuffs(MoodChangeType changeType)
    {
        foreach (SpiritType spirit in _spirits)
        {
            if (SpiritsStateManager.GetInstance().IsPassenger(spirit))
            {
                // Only passengers are touched, and with _excludeActiveSpirit the agenda's own
                // spirit is skipped; combined with _onlyGiveToActiveSpirit, this leaves no spirit
                // to buff.
                if (!_excludeActiveSpirit || _entry.agenda == null || spirit != _entry.agenda._spiritType)
                {
                    if (changeType == MoodChangeType.REMOVE)
                    {
                        // A removal goes through only when the buff is untimed or forced; timed
                        // buffs are left to run out.
                        if (_forceRemoveTimedBuffsWhenEntryInactive || (!_forceRemoveTimedBuffsWhenEntryInactive && !_moodBuff._removeAfterTime))
                            SpiritsStateManager.GetInstance().ChangeMoodBuff(spirit, _moodBuff, changeType);
                    }
                    else
                    {
                        SpiritsStateManager.GetInstance().ChangeMoodBuff(spirit, _moodBuff, changeType);
                    }
                }
            }
        }
    }

    private void EntryStarted(BaseAgendaEntry entry)
    {
        if (!_mustBeAtTargetPosition)
        {
            ChangeSpiritMoodBuffs(MoodChangeType.ADD);
        }
    }

    private void EntryEnded(BaseAgendaEntry entry)
    {
        ChangeSpiritMoodBuffs(MoodChangeType.REMOVE);
    }

    private void EntryAtPosition(BaseAgendaEntry entry)
    {
        if (_mustBeAtTargetPosition)
        {
            ChangeSpiritMoodBuffs(MoodChangeType.ADD);
        }
    }

    private void LeftPosition(BaseAgendaEntry entry)
    {
        if (_mustBeAtTargetPosition)
        {
            ChangeSpiritMoodBuffs(MoodChangeType.REMOVE);
        }
    }
}
