/*
 * Hides the chosen hint, or any hint that is showing, each time this object becomes active.
 */
using UnityEngine;

public class HideHintOnEnable : MonoBehaviour
{
    public bool _hideSpecificHint;
    public HintType _type;

    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so this flag limits that first
    /// activation to the single call from Start.
    /// </summary>
    private bool _isInitialized;

    private void OnEnable()
    {
        if (_isInitialized)
        {
            Execute();
        }
    }

    void Start()
    {
        Execute();
        _isInitialized = true;
    }

    private void Execute()
    {
        if (_hideSpecificHint)
        {
            GameUtil.DynamicHintSystem.HideHint(_type);
        }
        else
        {
            GameUtil.DynamicHintSystem.HideCurrentHint();
        }
    }
}
