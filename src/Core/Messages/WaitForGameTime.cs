/*
 * Coroutine wait that lasts until the NORMAL_TIME clock from GameUtil reaches the moment of
 * construction plus duration.
 */
using UnityEngine;

public class WaitForGameTime : CustomYieldInstruction
{
    private readonly float _endTime;

    public WaitForGameTime(float duration)
    {
        _endTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) + duration;
    }

    public override bool keepWaiting
    {
        get { return GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) < _endTime; }
    }
}
