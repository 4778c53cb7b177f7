/*
 * Removes a game flag on any frame in which the main player presses a button or, with _buttonsOnly
 * off, gives a non-zero direction.
 */
using UnityEngine;

public class RemoveFlagOnAnyPlayerInput : MonoBehaviour
{
    public SearchableGameFlag _flag;
    public bool _buttonsOnly = true;

    void LateUpdate()
    {
        if ((!_buttonsOnly && GameUtil.MainPlayerController.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) != Vector2.zero) 
            || GameUtil.MainPlayerAnyButtonPressed())
        {
            // This repeats on every frame the input lasts.
            GameFlagManager.GetInstance().RemoveFlag(_flag);
        }
    }
}
