/*
 * Tints an Image when it is enabled, using a list of conditions on a spirit's status flags.
 * OnEnable tests each condition against the assigned SpiritState and records the result on the
 * condition. Every condition that holds writes its color, so the last matching entry in the list
 * sets the final color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChangeColorSpiritStatusEnable : MonoBehaviour
{
    [System.Serializable]
    public class ConditionColor
    {
        public SpiritStatusCondition condition;
        public Color color;
        public bool onlyChangeAlpha;
        public bool conditionTrue;
    }

    public int _saveGame;
    public Image _image;
    public SpiritData _spiritData;
    public List<ConditionColor> _colorConditions = new List<ConditionColor>();
    private SpiritState _spiritState;
    public SpiritState SpiritState { get { return _spiritState; } set { _spiritState = value; } }

    /// <summary>
    /// Returns false when there is no spirit state. COMPLETE needs every listed flag set, and
    /// INCOMPLETE needs every one unset. An empty flag list returns true.
    /// </summary>
    private bool EvaluateSpiritStatusConditions(ConditionColor conditionColor)
    {
        SpiritStatusCondition condition = conditionColor.condition;
        if (_spiritState == null)
        {
            return false;
        }
        for (int i = 0; i < condition.flags.Count; i++)
        {
            if (condition.state == FlagState.COMPLETE && !_spiritState.HasStatusFlag(condition.flags[i]))
            {
                return false;
            }
            if (condition.state == FlagState.INCOMPLETE && _spiritState.HasStatusFlag(condition.flags[i]))
            {
                return false;
            }
        }
        return true;
    }

    private void OnEnable()
    {
        foreach (ConditionColor cond in _colorConditions)
        {
            cond.conditionTrue = false;
            if (EvaluateSpiritStatusConditions(cond))
            {
                // Writes the spirit's type into the condition object held in the list.
                cond.condition.type = _spiritData.general._type;
                cond.conditionTrue = true;
                float alpha = cond.color.a;
                // onlyChangeAlpha keeps the image's current RGB and takes only the alpha from the
                // condition color.
                if (cond.onlyChangeAlpha)
                {
                    _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, alpha);

                }
                else
                {
                    _image.color = new Color(cond.color.r, cond.color.g, cond.color.b, alpha);
                }


            }
        }

    }
}
