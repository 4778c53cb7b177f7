/*
 * Quest evaluated from spirit status flags, in two modes. In single-spirit mode it checks whether
 * the chosen spirit has the main flag, any alternative flag, or optionally the released flag;
 * _statusState DISABLED inverts that answer. Otherwise it counts the distinct spirits having the
 * main or any alternative flag and compares that count with _count using _comparer. While
 * initiated it listens for flag changes and re-evaluates on those that matter.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpiritProgressQuest : BaseQuest, IStatusFlagListener
{
    public enum Comparer
    {
        SMALLER = 0,
        SMALLER_OR_EQUAL = 10,
        EQUAL = 20,
        LARGER_OR_EQUAL = 30,
        LARGER = 40,
    }

    public bool _checkSpecificSpirit;
    [ValueDropdown("GetSpirits")][ShowIf("_checkSpecificSpirit")] public SpiritType _spiritType;
    public bool _autoCompleteIfReleased = true;

    public bool _onlyIncludeWelcomedPassengers;
    [ValueDropdown("GetStatusFlags")] public StatusFlag _statusFlag;
    public FlagState _statusState;
    public List<StatusFlag> _alternativeStatusFlags = new List<StatusFlag>();
    public Comparer _comparer = Comparer.LARGER_OR_EQUAL;
    [ShowIf("_checkSpecificSpirit", false)] public int _count = 1;

    protected override void InitiateInternal()
    {
        SpiritsStateManager.GetInstance().AddFlagListener(this);
    }

    protected override void TerminateInternal()
    {
        SpiritsStateManager.GetInstance().RemoveFlagListener(this);
    }

    public override bool EvaluateQuest()
    {
        if (_checkSpecificSpirit)
        {
            bool hasFlag = SpiritsStateManager.GetInstance().HasFlag(_spiritType, _statusFlag);
            if (!hasFlag && _autoCompleteIfReleased)
            {
                // When _autoCompleteIfReleased is set, a released spirit counts as having the
                // flag.
                hasFlag = SpiritsStateManager.GetInstance().HasFlag(_spiritType, StatusFlag.RELEASED);
            }

            if (!hasFlag)
            {
                for (int i = 0; i < _alternativeStatusFlags.Count; ++i)
                {
                    if (SpiritsStateManager.GetInstance().HasFlag(_spiritType, _alternativeStatusFlags[i]))
                    {
                        hasFlag = true;
                        break;
                    }
                }
            }

            // With DISABLED the quest holds only when none of the checked flags is present, so a
            // released spirit with auto-complete fails it.
            if (_statusState == FlagState.DISABLED)
            {
                return !hasFlag;
            }
            return hasFlag;
        }
        else
        {
            // A set merges spirits across flags, so a spirit with several tracked flags counts
            // once; {A,B} and {B,C} give a count of 3.
            HashSet<SpiritType> spirits = new HashSet<SpiritType>(
                SpiritsStateManager.GetInstance().GetSpiritsWithFlagState(_statusFlag, _onlyIncludeWelcomedPassengers)
            );

            for (int i = 0; i < _alternativeStatusFlags.Count; ++i)
            {
                HashSet<SpiritType> currentAlternateSpirits
                    = new HashSet<SpiritType>(SpiritsStateManager.GetInstance().GetSpiritsWithFlagState(_alternativeStatusFlags[i], _onlyIncludeWelcomedPassengers));

                foreach (SpiritType spirit in currentAlternateSpirits)
                {
                    if (!spirits.Contains(spirit))
                    {
                        spirits.Add(spirit);
                    }
                }
            }

            switch (_comparer)
            {
                case Comparer.SMALLER:
                    return spirits.Count < _count;
                case Comparer.SMALLER_OR_EQUAL:
                    return spirits.Count <= _count;
                case Comparer.EQUAL:
                    return spirits.Count == _count;
                case Comparer.LARGER_OR_EQUAL:
                    return spirits.Count >= _count;
                case Comparer.LARGER:
                    return spirits.Count > _count;
                default:
                    // Reached only for a value outside the five defined members, such as one cast
                    // from an int.
                    Debug.LogError("Comparer is undefined. Defaulting to LARGER_OR_EQUAL.");
                    return spirits.Count >= _count;
            }
        }
    }

    public void StatusFlagChanged(SpiritType spirit, StatusFlag flag, bool hasFlag)
    {
        // Released matters only in single-spirit mode with auto-complete, matching EvaluateQuest;
        // in count mode any spirit's change to a tracked flag triggers re-evaluation.
        if ((!_checkSpecificSpirit || spirit == _spiritType)
            && ((flag == _statusFlag || _alternativeStatusFlags.Contains(flag))
                || (_checkSpecificSpirit && _autoCompleteIfReleased && flag == StatusFlag.RELEASED)))
        {
            NotifyQuestProgressChanged();
        }
    }
}
