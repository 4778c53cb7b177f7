/*
 * Counts how many flag requirements currently hold: required-complete flags that are set, plus
 * required-incomplete flags that are unset. For each counter entry, it activates the enable
 * objects and deactivates the disable objects when the count fits, and swaps them otherwise. The
 * check runs once in Awake, or on every enable instead. It can also run on every flag change while
 * enabled, through the flag manager's listener registration.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagCounter : MonoBehaviour, IFlagListener
{
    [System.Serializable]
    public class CounterObjects
    {
        /// <summary>
        /// Compared with the satisfied-requirement count. It must equal that count, or only be at
        /// most the count when counterIsMinimum is set.
        /// </summary>
        public int counter;
        public List<GameObject> enableObjects;
        public List<GameObject> disableObjects;
        public bool counterIsMinimum;
    }

    public bool _doCheckOnEachEnable;
    public bool _doCheckOnEachFlagChange;
    public bool _onlyCheckTemporaryFlags;
    public List<SearchableGameFlag> _requiredComplete = new List<SearchableGameFlag>();
    public List<SearchableGameFlag> _requiredIncomplete = new List<SearchableGameFlag>();
    public List<CounterObjects> _enableCounter = new List<CounterObjects>();

    void Awake()
    {
        if (!_doCheckOnEachEnable)
        {
            CheckFlags();
        }
    }

    void OnEnable()
    {
        if (_doCheckOnEachEnable)
        {
            CheckFlags();
        }
        if(_doCheckOnEachFlagChange)
        {
            GameFlagManager.GetInstance().AddFlagListener(this);
        }
    }

    /// <summary>
    /// Unregisters so that a disabled counter stops recounting on flag changes.
    /// </summary>
    void OnDisable()
    {
        if (_doCheckOnEachFlagChange)
        {
            GameFlagManager.GetInstance().RemoveFlagListener(this);
        }
    }

    public bool IsTemporary()
    {
        return _onlyCheckTemporaryFlags;
    }

    /// <summary>
    /// Any flag change triggers a full recount, whichever flag changed.
    /// </summary>
    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        CheckFlags();
    }

    private void CheckFlags()
    {
        // Example: two required-complete flags with one set, plus one required-incomplete flag
        // that is unset, gives 2. An exact entry with counter 2 matches. A minimum entry with
        // counter 1 also matches, but one with counter 3 doesn't.
        int flagsNeeded = 0;

        foreach (SearchableGameFlag flag in _requiredComplete)
        {
            if (GameFlagManager.GetInstance().HasFlag(flag))
            {
                flagsNeeded++;
            }
        }
        foreach (SearchableGameFlag flag in _requiredIncomplete)
        {
            if (!GameFlagManager.GetInstance().HasFlag(flag))
            {
                flagsNeeded++;
            }
        }

        foreach (CounterObjects counterObject in _enableCounter) 
        {
            bool isCounterCorrect = false;
            if (counterObject.counterIsMinimum)
            {
                if (counterObject.counter <= flagsNeeded)
                {
                    isCounterCorrect = true;
                }
            }
            else 
            {
                if (counterObject.counter == flagsNeeded)
                {
                    isCounterCorrect = true;
                }
            }
            foreach (GameObject go in counterObject.enableObjects)
            {
                go.SetActive(isCounterCorrect);
            }
            foreach (GameObject go in counterObject.disableObjects)
            {
                go.SetActive(!isCounterCorrect);
            }
        }
    }
}
