/*
 * Waits for the main player's first directional input or button press, then activates each object
 * in _toggleOn and deactivates each in _toggleOff.
 */
using UnityEngine;

public class ToggleOnPlayerMovement : MonoBehaviour
{
    public GameObject[] _toggleOn;
    public GameObject[] _toggleOff;

    /// <summary>
    /// Nothing here resets this flag, so the swap happens at most once per component lifetime.
    /// </summary>
    bool _playerMoved = false;

    private void LateUpdate()
    {        
        if(!_playerMoved)
        {
            if(GameUtil.MainPlayerController.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) != Vector2.zero || GameUtil.MainPlayerAnyButtonPressed())
            {
                _playerMoved = true;

                foreach(GameObject entity in _toggleOn)
                {
                    entity.SetActive(true);
                }
                foreach (GameObject entity in _toggleOff)
                {
                    entity.SetActive(false);
                }
            }
        }
    }
}
