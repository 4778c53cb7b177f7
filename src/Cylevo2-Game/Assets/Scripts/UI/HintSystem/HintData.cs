/*
 * Asset describing one hint: its type, filter category, text, timing, display rules, optional
 * trigger conditions and an optional game event fired when it is shown.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HintData", menuName = "Cylevo/Hints/HintData", order = 0)]
public class HintData : ScriptableObject
{
    public HintType type;
    public HintFilterCategory filterCategory;
    public bool onlyShowOnce;

    [SerializeField, HideInInspector]
    string displayText = "CHANGE_THIS_TEXT";
    
    /// <summary>
    /// Seconds before automatic hiding; a negative value keeps the hint until something hides it.
    /// </summary>
    [RangeAttribute(-1, 1000)]
    public float showingTime = 10f;

    [LocalizedTextArea(50)]
    public LocalizedString message = new LocalizedString("CHANGE_THIS_TEXT");
    
    // Trigger Condition
    public bool _conditionEnabled;
    public EventCondition condition;
    public EventCondition[] _additionalConditions;
    
    // At what point in time this hint should start being considered a candidate to show
    [Range(0,1000)]
    public float timeBeforeShowing = 0;
    
    public bool freezeTimeWhileShowing;
    
    public bool _isGameEventSpecified;
    public GameEventType _gameEvent;

    /// <summary>
    /// With conditions enabled, the hint may show if the main condition or any additional one
    /// holds, evaluated in order until one is true; otherwise it may always show.
    /// </summary>
    public bool CanShowHint()
    {
        if (_conditionEnabled)
        {
            bool result = condition.Evaluate();
            for(int i = 0; i < _additionalConditions.Length && !result; i++)
            {
                result = _additionalConditions[i].Evaluate();
            }
            
            return result;
        }

        return true;
    }
}
