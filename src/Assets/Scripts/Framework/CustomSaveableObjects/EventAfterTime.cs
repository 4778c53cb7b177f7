/*
 * Holds a saveable timer. StartTimer stamps the current time in the chosen mode. On each hour
 * elapsed on the day schedule, once the span reaches the delay, it clears the stamp and invokes
 * the event. Only the stamp is saved and loaded, so a running timer carries across saves. An
 * optional event can fire on enable, and the timer can also start on enable.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class EventAfterTime : SerializableObject
{
    public float _timeBeforeEventInvoke = 0.0f;
    public TimeMode _timeMode;
    public bool _startTimerOnEnable = false;
    public UnityEngine.Events.UnityEvent _event;

    public bool _invokeOtherEventOnEnable = false;
    public bool _invokeOnlyIfTimerNotUp = false;
    public UnityEngine.Events.UnityEvent _onEnableEvent;

    /// <summary>
    /// Minus one means no timer is running; the checks treat any stamp of zero or less as stopped.
    /// </summary>
    private float _timeStarted = -1.0f;

    void OnEnable()
    {
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourChanged;
        // The on-enable event fires every time, or with the only-if-not-up option only while a
        // timer runs short of the delay. E.g. delay 5 and start 10: at time 13 it fires, at time
        // 16 it does not.
        if (_invokeOtherEventOnEnable &&
            (!_invokeOnlyIfTimerNotUp ||
             (_invokeOnlyIfTimerNotUp && _timeStarted > 0.0f && GameUtil.GetCurrentTime(_timeMode) - _timeStarted < _timeBeforeEventInvoke)))
        {
            _onEnableEvent.Invoke();
        }

        if (_startTimerOnEnable)
        {
            StartTimer();
        }
    }

    void OnDisable()
    {
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourChanged;
    }

    public void OnHourChanged(int hour)
    {
        // Checked only on hour ticks, so the event fires at the first tick at or after the delay,
        // not at the exact moment the delay ends.
        if (_timeStarted > 0.0f && (GameUtil.GetCurrentTime(_timeMode) - _timeStarted >= _timeBeforeEventInvoke))
        {
            // Cleared before invoking, so a listener that calls StartTimer keeps its new stamp.
            _timeStarted = -1.0f;
            _event.Invoke();
        }
    }

    public void StartTimer()
    {
        _timeStarted = GameUtil.GetCurrentTime(_timeMode); 
    }

    //
    // Save & Load
    //

    public override void Deserialize(byte[] data)
    {
        // Restores only the stamp; -1 stays stopped after loading.
        _timeStarted = DataSerializer.Deserialize<float>(data);
    }

    public override void NewSerializable()
    {
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_timeStarted);
    }
}
