/*
 * Scrubs a clip by schedule time: enabling plays it frozen at speed zero, and each LateUpdate sets
 * its time to _currentTime in seconds.
 */
using UnityEngine;

public class ScheduleAnimation : MonoBehaviour
{
    public Animation _animation;
    public AnimationClip _clip;

    AnimationState _state;

    void OnEnable()
    {
        _animation.clip = _clip;
        _animation.Play(PlayMode.StopAll);
        _state = _animation[_clip.name];
        _state.speed = 0;
    }

    void OnDisable()
    {
        _animation.Stop();
    }

    void LateUpdate()
    {
        _state.time = GameUtil.DayScheduleManager._currentTime;
    }
}
