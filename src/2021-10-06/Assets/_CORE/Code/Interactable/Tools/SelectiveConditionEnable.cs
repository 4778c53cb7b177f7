/*
 * Enables only the first object in an ordered list whose condition holds and disables the rest,
 * like an if/else chain. The check runs on enable. When _checkOnFlagChange is set, it runs again
 * whenever a flag named by any pair's condition changes, through the flag manager's listener list.
 * AddAllChildren fills the list from direct children.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectiveConditionEnable : MonoBehaviour, IFlagListener
{
    [System.Serializable]
    public class EventConditionGameObjectPair
    {
        public EventCondition _condition;
        public GameObject _gameObject;
        public EventConditionGameObjectPair(GameObject gameObject)
        {
            _gameObject = gameObject;
            _condition = new EventCondition();
        }

        public bool Evaluate()
        {
            return _condition.Evaluate();
        }

        public void Toggle(bool state)
        {
            _gameObject.SetActive(state);
        }
    }

    public List<EventConditionGameObjectPair> _conditionSet;
    public bool _checkOnFlagChange;
    public bool _checkOnlyTempFlags;

    public void AddAllChildren()
    {
        // Appends each direct child not already in the list, paired with a new default condition;
        // existing pairs are left unchanged.
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            bool existingRef = false;
           foreach(var pair in _conditionSet)
           {
               if(pair._gameObject == gameObject.transform.GetChild(i).gameObject)
               {
                   existingRef = true;
                   break;
               }
           }

           if(!existingRef)
           {
               _conditionSet.Add(new EventConditionGameObjectPair(gameObject.transform.GetChild(i).gameObject));
           }
        }
    }

    void OnEnable()
    {
        Evaluate();
        if(_checkOnFlagChange)
        {
            GameFlagManager.GetInstance().AddFlagListener(this);
        }
    }

    void OnDisable()
    {
        if(_checkOnFlagChange)
        {
            GameFlagManager.GetInstance().RemoveFlagListener(this);
        }
    }

    /// <summary>
    /// Any matching flag triggers one full re-evaluation and then stops; the new state value is not
    /// used.
    /// </summary>
    public void FlagChanged(GameFlag flag, bool state)
    {
        foreach(var pair in _conditionSet)
        {
            if(pair._condition._checkFlags)
            {
                foreach(var condition in pair._condition._flags)
                {
                    if(condition == flag)
                    {
                        Evaluate();
                        return;
                    }
                }
            }
        } 
    }

    public bool IsTemporary()
    {
        // Reports _checkOnlyTempFlags through the listener interface.
        return _checkOnlyTempFlags;
    }

    public void Evaluate()
    {
        bool alreadyEnabled = false;
        foreach (var pair in _conditionSet)
        {
            // Pairs after the first match are switched off without evaluating their conditions.
            // Example: conditions false, true, true leave only the second object active; if none
            // hold, all objects are off.
            if(!alreadyEnabled)
            {
                alreadyEnabled = pair.Evaluate();
                pair.Toggle(alreadyEnabled);
            }
            else
            {
                pair.Toggle(false);
            }
        }
    }
}
