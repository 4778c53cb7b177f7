using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Moves the boat along a track as a 0..1 progress value, easing its speed toward a target and
/// stopping short of blockers and stoppers. It registers itself as GameUtil.BoatMovementManager in
/// Awake.
/// </summary>
public class BoatMovementManager : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] float  _progress;
    public float _movementLength = 1000f;

    public BalanceDataProperty _boatSpeed;
    public BalanceDataProperty _boatAcceleration;
    public BalanceDataProperty _boatDecceleration;
    public bool _stopBoat;

    bool _boatIsMoving;
    bool _boatCompletelyStopped = true;

    float _activeSpeed;

    List<float> _forcedBoatSpeed = new List<float>();

    private void Awake()
    {
        _movementLength = 0.1f;
        GameUtil.BoatMovementManager = this;
    }

    /// <summary>
    /// Can be used to force a special boat speed. For example, nav scale cinematic.
    /// Can be added more than once and will always use the highest go value. Has to be removed after.
    /// </summary>
    /// <param name="speed"></param>
    public void AddForcedBoatSpeed(float speed)
    {
        _forcedBoatSpeed.Add(speed);
        // The ascending sort keeps the largest forced speed last, which is the entry Update reads.
        // Remove deletes only one equal entry, so each add needs its own removal.
        _forcedBoatSpeed.Sort((a, b) => a.CompareTo(b));
    }

    /// <summary>
    /// Removes forced boat speed.
    /// </summary>
    /// <param name="speed"></param>
    public void RemoveForcedBoatSpeed(float speed)
    {
        _forcedBoatSpeed.Remove(speed);
    }

    void Update()
    {
        float oldActiveSpeed = _activeSpeed;

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING)) {
            // Braking distance is v*t - 0.5*d*t*t with t = v/d. For example, speed 4 and
            // deceleration 2 give t = 2 and distance 8 - 4 = 4.
            float brakingTime = _activeSpeed / _boatDecceleration;
            float brakingDistance = _activeSpeed * brakingTime - 0.5f * _boatDecceleration * brakingTime * brakingTime;

            float target = CalculateClosestBoatBlocker();

            // The boat keeps accelerating only while the distance left to the nearest blocker is
            // greater than the braking distance. So it starts braking early enough to stop at the
            // blocker. _stopBoat or any active stopper also forces braking.
            if((target - _progress) * _movementLength > brakingDistance && _stopBoat == false && GameUtil.BoatStopperManager.BoatStopped == false) {
                if(_boatIsMoving == false) {
                    _boatIsMoving = true;
                    GameUtil.EventManager.FireEvent(GameEventType.BOAT_STARTED, null);
                }

                // A forced speed replaces the modifier-scaled base speed; it is not multiplied by
                // the modifiers.
                float acceleratingToSpeed = _forcedBoatSpeed.Count > 0 ? _forcedBoatSpeed[_forcedBoatSpeed.Count - 1] : _boatSpeed * speedModifier;
                _activeSpeed = Mathf.MoveTowards(_activeSpeed, acceleratingToSpeed, _boatAcceleration * Time.deltaTime);
            } else {
                if(_boatIsMoving == true) {
                    _boatIsMoving = false;
                    GameUtil.EventManager.FireEvent(GameEventType.BOAT_STOPPED, null);
                }

                _activeSpeed = Mathf.MoveTowards(_activeSpeed, 0, _boatDecceleration * Time.deltaTime);
            }

            // MoveBoat moves toward the blocker target and never past it, so the boat cannot
            // overshoot a blocker.
            MoveBoat(_activeSpeed * Time.deltaTime, target);

            // The progress setter clamps to 1, so reaching the end of the track ends navigation.
            if(progress >= 1.0f) {
                GameUtil.NavSystem.StopNavigation();
            }
        } else {
            _activeSpeed = 0;
        }

        // BOAT_STOPPED fires as soon as braking starts. This event fires only once speed has
        // reached exactly 0, and the flag makes it fire once per stop.
        if(_activeSpeed == 0 && _boatCompletelyStopped == false) {
            _boatCompletelyStopped = true;
            GameUtil.EventManager.FireEvent(GameEventType.BOAT_STOPPED_COMPLETELY, null);
        }

        if(_activeSpeed > 0.00001 && _boatCompletelyStopped == true) {
            _boatCompletelyStopped = false;
            GameUtil.EventManager.FireEvent(GameEventType.BOAT_JUST_STARTED, null);
        }

        // Wind rises while the boat accelerates and falls while it brakes, and is never allowed
        // below 0.
        GameUtil.Wind += _activeSpeed - oldActiveSpeed;

        if(GameUtil.Wind < 0)
            GameUtil.Wind = 0;
    }

    List<ParallaxObjectBoatBlocker> _boatBlockers = new List<ParallaxObjectBoatBlocker>();

    /// <summary>
    /// Parallax objects can be added as boat blockers. They will stop the boat and the location they don't move but
    /// in their hotspot.
    /// </summary>
    /// <param name="boatBlocker"></param>
    public void AddBoatBlocker(ParallaxObjectBoatBlocker boatBlocker)
    {
        _boatBlockers.Add(boatBlocker);
    }

    /// <summary>
    /// Removes boat blockers.
    /// </summary>
    /// <param name="boatBlocker"></param>
    public void RemoveBoatBlocker(ParallaxObjectBoatBlocker boatBlocker)
    {
        _boatBlockers.Remove(boatBlocker);
    }

    /// <summary>
    /// Loops through all relevant blockers to find where the blockers hotspot is.
    /// </summary>
    /// <returns></returns>
    float CalculateClosestBoatBlocker()
    {
        // Starting at 1 means that with no blockers the boat can run to the end of the track.
        float target = 1f;
        for(int i = 0; i < _boatBlockers.Count; i++)
        {
            target = Mathf.Min(target, _boatBlockers[i].GetBoatBlockerProgressPosition());
        }

        return target;
    }

    public float currentBoatSpeed
    {
        get{ return _activeSpeed; }
    }

    /// <summary>
    /// Moves the boat and clamp it between the target progress. Final position might not match movement definition if there is not the space
    /// to move.
    /// </summary>
    /// <param name="distance"></param>
    /// <param name="targetProgress"></param>
    public void MoveBoat(float distance, float targetProgress)
    {
        if(_movementLength > 0) {
            // Distance is converted into a progress step. For example, length 0.1 and distance
            // 0.05 give a step of 0.5. With no positive length the boat does not move.
            progress = Mathf.MoveTowards(progress, targetProgress, distance / _movementLength);
        }
    }

    List<IBoatSpeedModifier> _modifiers = new List<IBoatSpeedModifier>();

    public void AddBoatSpeedModifier(IBoatSpeedModifier modifier)
    {
        _modifiers.Add(modifier);
    }

    public void RemoveBoatSpeedModifier(IBoatSpeedModifier modifier)
    {
        _modifiers.Remove(modifier);
    }

    /// <summary>
    /// Product of all registered modifiers; 1 when there are none. For example, 0.5 and 2 give 1.
    /// </summary>
    float speedModifier
    {
        get {
            float modifier = 1f;

            for(int i = 0; i < _modifiers.Count; i++)
            {
                modifier *= _modifiers[i].boatSpeedModifier;
            }

            return modifier;
        }
    }

    public float traveledDistance
    {
        get {
            return progress * _movementLength;
        }
    }

    public float progress
    {
        get { return _progress; }
        // Progress always stays within 0..1.
        set { _progress = Mathf.Clamp01(value); }
    }

    public float TransformUnitsIntoProgress(float units)
    {
        // Returns 0 when the length is not positive, avoiding a division by zero.
        if (_movementLength > 0)
        {
            return units / _movementLength ;
        }

        return 0;
    }
}
