/*
 * Open and Close do nothing when repeated and bracket the subclass hooks. Open activates the
 * object, runs InitializeDisplay only on the first opening, then calls OnDisplayOpened. Close
 * calls OnDisplayClosed before deactivating the object. Both public UpdateDisplay overloads feed
 * one virtual method, passing a zero direction or InputType.NONE for the half not given.
 */
using UnityEngine;

// Base of the menus driven by an activity: opened and closed by it, fed its directions and inputs.
public class BaseDisplay<T> : MonoBehaviour
{
    public BaseController tempHackController;

    protected bool _isOpened;
    private bool _isDisplayInitialized;

    public void Open()
    {
        if (_isOpened)
        {
            return;
        }
        gameObject.SetActive(true);
        if (!_isDisplayInitialized)
        {
            _isDisplayInitialized = true;
            InitializeDisplay();
        }
        _isOpened = true;
        OnDisplayOpened();
    }

    public void Close()
    {
        if (!_isOpened)
        {
            return;
        }
        _isOpened = false;
        OnDisplayClosed();
        gameObject.SetActive(false);
    }

    public void UpdateDisplay(Vector2 inputDirection)
    {
        UpdateDisplay(inputDirection, InputType.NONE);
    }

    public void UpdateDisplay(InputType input)
    {
        UpdateDisplay(Vector2.zero, input);
    }

    protected virtual void UpdateDisplay(Vector2 inputDirection, InputType input)
    {
    }

    protected virtual void InitializeDisplay()
    {
    }

    protected virtual void OnDisplayOpened()
    {
    }

    protected virtual void OnDisplayClosed()
    {
    }

    public virtual void ActivateSelectedItem()
    {
    }

    public virtual T GetSelectedItem()
    {
        return default(T);
    }

    protected InputDirection GetInputDirection(Vector2 input)
    {
        // Picks the dominant axis, and on an exact tie the vertical one wins: (1, 1) gives UP and
        // (0.5, -0.7) gives DOWN.
        if (input == Vector2.zero)
        {
            return InputDirection.NONE;
        }
        if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
        {
            return input.x > 0 ? InputDirection.RIGHT : InputDirection.LEFT;
        }
        return input.y > 0 ? InputDirection.UP : InputDirection.DOWN;
    }
}
