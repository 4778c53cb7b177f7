/*
 * Mirrors whether the main player is holding one input action. While it is held, _objectsToEnable
 * are on and _objectsToDisable are off, and on release both sets flip back. _isActive records
 * which state was last applied, so objects are touched only on transitions, not every frame.
 */
using UnityEngine;

public class ToggleObjectsOnSpecificPlayerInput : MonoBehaviour
{
    public InputType                     _inputType = InputType.DEPRECATED_TRADE_CONFIRM;
    public GameObject[]                     _objectsToEnable;
    public GameObject[]                     _objectsToDisable;
    public bool                             _inverseOperationOnInputEnd;

    private bool                            _isActive;
    
    /// <summary>
    /// Seeding _isActive as the opposite of the current input forces the first LateUpdate to apply
    /// one state. For example, if the action is not held, _isActive starts true and the release
    /// branch hides _objectsToEnable.
    /// </summary>
    void Start()
    {
        // Current state is enabled if input is not currently being given
        _isActive = !GameUtil.MainPlayerController.GetAction(_inputType);
    }

    private void LateUpdate()
    {
        bool isInputGiven = GameUtil.MainPlayerController.GetAction(_inputType);

        if (!_isActive && isInputGiven)
        {
            // Put the action button prompt back
            foreach (var obj in _objectsToEnable)
            {
                obj.SetActive(true);
            }

            foreach (var obj in _objectsToDisable)
            {
                obj.SetActive(false);
            }

            _isActive = true;
        }
        else if (_isActive && !isInputGiven)
        {
            // This means that the event was triggered
            foreach (var obj in _objectsToEnable)
            {
                obj.SetActive(false);
            }

            foreach (var obj in _objectsToDisable)
            {
                obj.SetActive(true);
            }

            _isActive = false;
        }
    }
}
