/*
 * Mirrors a spirit's mood, and optionally its hunger, onto scene objects and status flags. It
 * listens for the spirit state's mood changes and, when _testHunger is on, for newly registered
 * food. Each event reruns every define: when the state comparison holds, its objects are activated
 * and its flags added; otherwise the objects are deactivated and the flags removed. A mood change
 * also reruns the hunger defines when hunger testing is on.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Enables and disables GameObject and applies flag according to spirit mood state.
/// </summary>
public class MoodToggleSwitch : MonoBehaviour
{
    public bool _autoSpiritType;
    public SpiritType _spiritType;
    public List<MoodToggleSwitchDefine> _defines;

    public bool _testHunger = false;
    public List<HungerToggleSwitchDefine> _hungerDefines;

    public void Awake()
    {
        // This runs in Awake so the type is set before OnEnable subscribes to that spirit's state.
        if(_autoSpiritType)
        {
            _spiritType = GetComponentInParent<SpiritManager>()._type;
        }
    }

    public void OnEnable()
    {
        SpiritState state = SpiritsStateManager.GetInstance().GetSpiritState(_spiritType);
        state.SpiritMoodChanged += OnSpiritMoodChanged;
        if (_testHunger)
        {
            state.NewFoodRegistered += OnSpiritFed;
        }
    }

    public void OnDisable()
    {
        // _spiritType and _testHunger must match their values at OnEnable, or the handlers stay
        // attached to the state they were added to.
        SpiritState state = SpiritsStateManager.GetInstance().GetSpiritState(_spiritType);
        state.SpiritMoodChanged -= OnSpiritMoodChanged;
        if (_testHunger)
        {
            state.NewFoodRegistered -= OnSpiritFed;
        }
    }

    void OnSpiritMoodChanged(float mood, MoodBuffStateChange change)
    {
        Evaluate();
    }

    void OnSpiritFed()
    {
        EvaluateHunger();
    }

    void EvaluateHunger()
    {
        HungerState hungerState = SpiritsStateManager.GetInstance().GetSpiritHungerState(_spiritType);

        foreach(var hungerDefine in _hungerDefines)
        {
            // States are compared as integers, so the result depends on enum order; the current
            // state is passed first and the define's state second.
            bool evaluation = GameUtil.UseComparisonOperator((int)hungerState, (int)hungerDefine.state, hungerDefine.comparisonOperator);
            foreach (GameObject go in hungerDefine.stateObjects)
            {
                go.SetActive(evaluation);
            }

            // Flags follow each evaluation, so a false result removes a flag even if something
            // else had added it.
            foreach (StatusFlag flag in hungerDefine.statusFlags)
            {
                if(evaluation)
                {
                    SpiritsStateManager.GetInstance().AddFlag(_spiritType, flag);
                }
                else
                {
                    SpiritsStateManager.GetInstance().RemoveFlag(_spiritType, flag);
                }
            }
        }
    }

    void Evaluate()
    {
        MoodState moodState = SpiritsStateManager.GetInstance().GetSpiritMoodState(_spiritType);

        // Defines are applied in list order, so when two defines share an object or flag, the last
        // one decides its final state.
        foreach( MoodToggleSwitchDefine define in _defines)
        {
            bool evaluation = GameUtil.UseComparisonOperator((int)moodState, (int)define.state, define.comparisonOperator);
            foreach (GameObject go in define.stateObjects)
            {
                go.SetActive(evaluation);
            }

            foreach (StatusFlag flag in define.statusFlags)
            {
                if(evaluation)
                {
                    SpiritsStateManager.GetInstance().AddFlag(_spiritType, flag);
                }
                else
                {
                    SpiritsStateManager.GetInstance().RemoveFlag(_spiritType, flag);
                }
            }
        }

        // Hunger is also re-evaluated on mood changes, not only when food is registered.
        if(_testHunger)
        {
            EvaluateHunger();
        }
    }

}

[System.Serializable]
public class MoodToggleSwitchDefine
{
    public MoodState state;
    public ComparisonOperator comparisonOperator;
    public GameObject[] stateObjects;
    public StatusFlag[] statusFlags;

}

[System.Serializable]
public class HungerToggleSwitchDefine
{
    public HungerState state;
    public ComparisonOperator comparisonOperator;
    public GameObject[] stateObjects;
    public StatusFlag[] statusFlags;
}
