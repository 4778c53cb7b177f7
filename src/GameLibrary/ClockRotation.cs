/*
 * Turns _clock about Z to the angle of the latest entry in _rotationTimes that starts before the
 * looping time of day. It snaps there on enable, otherwise eases along _adjustCurve over
 * _adjustTime seconds, and raises _onHourChanged when a new target is picked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ClockRotation : MonoBehaviour
{
    [System.Serializable]
    public struct ClockRotationTime
    {
        public float _startTime;
        public float _targetRotation;
    }

    public List<ClockRotationTime> _rotationTimes = new List<ClockRotationTime>();
    public UnityEvent _onHourChanged = new UnityEvent();

    public GameObject _clock;

    public AnimationCurve _adjustCurve;
    public float _adjustTime;

    float _adjustTimer = 0;
    float _startAngle = 0;

    float _targetAngle = 0;
    float _angle = 0;

    void Awake()
    {
        // UpdateClock stops at the first entry not earlier than the current time, so entries must
        // be in ascending start order.
        _rotationTimes.Sort(delegate (ClockRotationTime a, ClockRotationTime b)
        {
            return a._startTime.CompareTo(b._startTime);
        });
    }


    void OnEnable()
    {
        UpdateClock(true);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateClock(false);
    }


    void UpdateClock(bool isInstant)
    {
        // Before the first entry starts, the last one stays selected; an empty list throws here.
        ClockRotationTime newRotationTime = _rotationTimes[_rotationTimes.Count - 1];
        for (int i = 0; i < _rotationTimes.Count; i++)
        {
            if (_rotationTimes[i]._startTime >= GameUtil.DayScheduleManager.loopingTime)
            {
                break;
            }

            newRotationTime = _rotationTimes[i];
        }

        if (newRotationTime._targetRotation != _targetAngle)
        {
            _targetAngle = newRotationTime._targetRotation;
            _adjustTimer = 0;
            // Dropping a full turn keeps the hand moving forward: from 330 toward 30 it lerps from
            // -30 up to 30.
            if (_angle > _targetAngle)
            {
                _angle -= 360;
            }
            _startAngle = _angle;

            if (!isInstant)
            {
                _onHourChanged.Invoke();
            }
        }

        if (_angle != _targetAngle)
        {
            _angle = isInstant ? _targetAngle : Mathf.LerpUnclamped(_startAngle, _targetAngle, _adjustCurve.Evaluate(_adjustTimer / _adjustTime));
            _adjustTimer += Time.deltaTime;
        }

        _clock.transform.localRotation = Quaternion.Euler(0, 0, _angle);
    }
}
