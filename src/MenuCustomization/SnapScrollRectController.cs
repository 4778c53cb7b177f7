/*
 * Each frame, reads the right and left inputs from the assigned player controller, or the main one
 * when none is set, and moves the snap scroll selection to the next or previous child.
 */
using UnityEngine;

public class SnapScrollRectController : MonoBehaviour
{
    public SnapScrollRect _snapScrollRect;
    public ConfigurableInput _moveRightControl;
    public ConfigurableInput _moveLeftControl;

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

        if (_moveRightControl.GetInputPositive(controller, true))
        {
            _snapScrollRect.SelectNext();
        }

        if (_moveLeftControl.GetInputPositive(controller, true))
        {
            _snapScrollRect.SelectPrevious();
        }
    }
}
