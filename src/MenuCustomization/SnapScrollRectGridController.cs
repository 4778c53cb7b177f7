/*
 * Moves the snap scroll selection through its children as a grid laid out row by row with step
 * items per row: left and right step by one within a row, and up and down jump by step. Input
 * comes from the assigned player controller, or the main one when none is set.
 */
using UnityEngine;

public class SnapScrollRectGridController : MonoBehaviour
{

    public SnapScrollRect _snapScrollRect;

    [Tooltip("The step size for moving against the axis of the grid")]
    public int step;
    public ConfigurableInput _moveRightControl;
    public ConfigurableInput _moveLeftControl;
    public ConfigurableInput _moveDownControl;
    public ConfigurableInput _moveUpControl;

    private PlayerController _controller;

    public void SetController(PlayerController controller)
    {
        _controller = controller;
    }

    void Update()
    {
        PlayerController controller;

        if (_controller != null)
        {
            controller = _controller;
        }
        else
        {
            controller = GameUtil.MainPlayerController;
        }

        // Example with step 3: index 5 gives 5 % 3 = 2, the last column, so right is blocked.
        if (_moveRightControl.GetInputPositive(controller, true) && _snapScrollRect.currentIndex % step != step - 1)
        {
            _snapScrollRect.SelectNext();
        }

        if (_moveLeftControl.GetInputPositive(controller, true) && _snapScrollRect.currentIndex % step != 0)
        {
            _snapScrollRect.SelectPrevious();
        }

        // Example with 7 children and step 3: from index 4, 4 + 3 = 7 is out of range, so down
        // does nothing.
        if (_moveDownControl.GetInputPositive(controller, true) && _snapScrollRect.currentIndex + step < _snapScrollRect._content.childCount)
        {
            _snapScrollRect.GoTo(_snapScrollRect.currentIndex + step);
        }

        if (_moveUpControl.GetInputPositive(controller, true) && _snapScrollRect.currentIndex - step >= 0)
        {
            _snapScrollRect.GoTo(_snapScrollRect.currentIndex - step);
        }
    }
}
