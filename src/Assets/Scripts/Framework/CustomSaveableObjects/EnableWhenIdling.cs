/*
 * While the required game flag is set, activates an object after the player gives no movement or
 * button input for the delay. Any input restarts the idle timer, and so does each frame in which
 * the object is already active.
 */
using UnityEngine;

public class EnableWhenIdling : MonoBehaviour
{
    public GameObject _enableWhenIdling;
    public float _idlingDelay = 30;// seconds
    public SearchableGameFlag _requiredFlag;

    private float _idlingTimer;

    void LateUpdate()
    {
        if(GameFlagManager.GetInstance().HasFlag(_requiredFlag))
        {
            // Time since level load restarts with each level, so a stamp from an earlier level
            // that lies ahead of the clock is pulled back to now. Otherwise the idle span would
            // start out negative.
            if (Time.timeSinceLevelLoad < _idlingTimer)
            {
                _idlingTimer = Time.timeSinceLevelLoad;
            }

            if (GameUtil.MainPlayerController.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL) !=
                Vector2.zero || GameUtil.MainPlayerAnyButtonPressed())
            {
                // Player pressed a key
                _idlingTimer = Time.timeSinceLevelLoad;
            }
            else
            {
                // Player did NOT press a key
                if (!_enableWhenIdling.activeSelf)
                {
                    // E.g. with a 30 s delay and the last input at 100 s, the object appears on
                    // the first frame at or after 130 s.
                    if (Time.timeSinceLevelLoad - _idlingTimer >= _idlingDelay)
                    {
                        _enableWhenIdling.SetActive(true);
                        _idlingTimer = 0;
                    }
                }
                else
                {
                    // While the object is shown the timer follows the clock, so idling is counted
                    // afresh from the moment it is hidden.
                    _idlingTimer = Time.timeSinceLevelLoad;
                }
            }
        }
    }
}
