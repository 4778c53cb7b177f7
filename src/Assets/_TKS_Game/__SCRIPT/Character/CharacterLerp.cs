/*
 * Moves a character along x to a target over physics steps, testing for walls and ground ahead at
 * each step, and sequences its animations: an optional turn, an idle-to-run transition or an entry
 * clip, the run loop, and run-to-idle on arrival. The coroutine sets the three animation-stage
 * flags, and OnAnimationCompleted, which is subscribed only while the component is enabled, sets
 * them as clips finish, so the loop moves to the next stage as each clip ends. Callers start a
 * move with LERPToLocation and learn the result from the callback: true on arrival, false when
 * blocked, without ground ahead or stuck.
 */
using UnityEngine;
using System.Collections;
using System;

public class CharacterLerp : MonoBehaviour
{
    public Character _character;

    [TooltipAttribute("If player closer than this distance to target, will be teleported instead of lerped")]
    public float _maxDistanceForTeleport = 0.3f;

    [TooltipAttribute("The speed that should be used when lerping character to a destination. This should usually be the RunSpeed property")]
    public BalanceDataProperty _locationCorrectionSpeed;

    [TooltipAttribute("The animation that should be played when lerping the character to a destination.")]
    public string _locationCorrectionAnimation;
    public bool _playTransitionAnimation;
    public bool _playTurnAnimation;

    /// <summary>
    /// These names are looked up on the character's animator; a name with no matching clip is
    /// logged as an error by CharacterPlayAnimation and nothing plays.
    /// </summary>
    public string _runToIdle = "Run_to_Idle", _idleToRun = "Transition_Idle_to_Run", _idle = "Idle", _idlePassive = "Idle";
    public string _idleTurn = "Idle_turn", _runTurn = "Run_to_run", _runtoIdleTurn = "Transition_Run_to_Idle_Flipped";

    public const float DefaultLERPSlopeTolerance = 0.5f;
    public const float LERPGiveUpThreshold = 0.001f; //if the number of frames moved is too small, that means we may be stuck on something
    /// <summary>
    /// Compared with an int counter of consecutive near-still steps: five steps in a row that each
    /// move less than LERPGiveUpThreshold end the move with failure.
    /// </summary>
    public const float LERPGiveUpCount = 5;

    string _inAnimation;
    /// <summary>
    /// Shared with OnAnimationCompleted, which sets them when the entry, transition and run-turn
    /// clips finish; the movement loop reads them to pick the next clip.
    /// </summary>
    bool _inAnimationPlayed, _transitionAnimationPlayed, _turnAnimationPlayed;

    /// <summary>
    /// Only the most recently started move is tracked here.
    /// </summary>
    IEnumerator _lerpCoroutine;

    void Awake()
    {
        if (_character == null)
        {
            _character = GetComponent<Character>();
        }

    }

    void OnEnable()
    {
        // Relies on Awake having filled _character, since the subscription reads its animator.
        _character._animator.AnimationCompleted += OnAnimationCompleted;
    }

    void OnDisable()
    {
        _character._animator.AnimationCompleted -= OnAnimationCompleted;
    }

    /// <summary>
    /// Stops every coroutine on this component, not just the move. It leaves _lerpCoroutine set and
    /// does not invoke the completion callback.
    /// </summary>
    public void CancelLERPToLocation()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Stops the coroutine that does the lerping
    /// </summary>
    public void StopLerpCoroutine()
    {
        if (_lerpCoroutine != null)
        {
            StopCoroutine(_lerpCoroutine);
            _lerpCoroutine = null;
        }
    }

    /// <summary>
    /// Returns the Coroutine so callers can yield on it. Starting a new move replaces the tracked
    /// enumerator but does not stop a move already running.
    /// </summary>
    public Coroutine LERPToLocation(Vector3 location, float lerpFallHeightTolerance = DefaultLERPSlopeTolerance, float successRange = 0f, string inAnimation = null, Action<bool> operationCompletedCallback = null, bool faceBackward = false, float speedOverride = -1, bool deccelerate = false, bool canTeleport = true)
    {
        _lerpCoroutine = LERPToLocationCoroutine(location, lerpFallHeightTolerance, successRange, inAnimation, operationCompletedCallback, faceBackward, speedOverride, deccelerate, canTeleport);
        return StartCoroutine(_lerpCoroutine);
    }

    IEnumerator LERPToLocationCoroutine(Vector3 location, float lerpFallHeightTolerance = DefaultLERPSlopeTolerance, float successRange = 0f, string inAnimation = null, Action<bool> operationCompletedCallback = null, bool faceBackward = false, float speedOverride = -1, bool deccelerate = false, bool canTeleport = true)
    {
        Vector3 startPosition = transform.position;
        _inAnimation = inAnimation;
        _transitionAnimationPlayed = false;
        _turnAnimationPlayed = false;

        // The floor of 0.01 lets the loop end even when successRange is 0; with 0, the character
        // stops within 0.01 and is snapped to the exact x at the end.
        float iterRange = Mathf.Max(0.01f, successRange);
        // Zeroing velocity and waiting one physics step keeps the physics manager from pushing the
        // character while the coroutine moves it.
        _character._physicsManager.ChangeVelocityExternal(Vector2.zero);
        yield return new WaitForFixedUpdate();

        // With no speed data and no override, all movement is skipped and the code goes straight
        // to the run-to-idle check, the snap and a success callback.
        if ((_locationCorrectionSpeed.balanceData != null || speedOverride > 0) == true)
        {
            float speed = 0f;
            float startSpeed = 0f;
            if (speedOverride > 0)
            {
                speed = speedOverride;
                startSpeed = speedOverride;
            }
            else
            {
                speed = _locationCorrectionSpeed.GetValue();
                startSpeed = speed;
            }

            bool initalFlipDirection = _character._animator.Sprite.FlipX;
            // Keeping the current y and z makes the distance test and the movement purely
            // horizontal.
            Vector3 targetLocation = location;
            targetLocation.y = transform.position.y;
            targetLocation.z = transform.position.z;

            // Within _maxDistanceForTeleport (for example 0.2 away with the default 0.3) the
            // character is not stepped at all: only reachability is checked, and the snap at the
            // end places it.
            bool shouldTeleport = ShouldTeleport(targetLocation) && canTeleport;

            if (!shouldTeleport && Mathf.Abs(transform.position.x - location.x) > iterRange)
            {
                _character.FaceTowardsPosition(location, faceBackward);
            }

            // A turn clip plays only if facing actually flipped and the current clip is a run or
            // idle clip: a teleport turns from run with _runTurn and from idle with _idleTurn,
            // while a moving turn always uses _runTurn. In every other case the turn counts as
            // done.
            if (_playTurnAnimation && initalFlipDirection != _character._animator.Sprite.FlipX)
            {
                if (IsCurrentClipEqualTo(_locationCorrectionAnimation) || IsCurrentClipEqualTo(_idleToRun) || IsCurrentClipEqualTo(_idle) || IsCurrentClipEqualTo(_idlePassive))
                {
                    if (shouldTeleport)
                    {
                        if (IsCurrentClipEqualTo(_locationCorrectionAnimation) || IsCurrentClipEqualTo(_idleToRun))
                        {
                            CharacterPlayAnimation(_runTurn);
                        }
                        else if (IsCurrentClipEqualTo(_idle) || IsCurrentClipEqualTo(_idlePassive))
                        {
                            CharacterPlayAnimation(_idleTurn);
                        }
                    }
                    else
                    {
                        CharacterPlayAnimation(_runTurn);
                    }
                }
                else
                {
                    _turnAnimationPlayed = true;
                }
            }
            else
            {
                _turnAnimationPlayed = true;
            }

            Vector3 previousPosition = transform.position;
            int breakCount = 0;
            _inAnimationPlayed = false;

            // Restored on every failure path so an aborted move does not leave the run clip
            // playing.
            var oldClip = _character._animator.CurrentClip;

            if (string.IsNullOrEmpty(_inAnimation))
            {
                _inAnimationPlayed = true;
            }

            if (!shouldTeleport)
            {
                // The transition counts as done when transitions are off or the character is
                // already in the run clip.
                if (!_playTransitionAnimation || IsCurrentClipEqualTo(_locationCorrectionAnimation))
                {
                    _transitionAnimationPlayed = true;
                }

                while (Mathf.Abs(transform.position.x - targetLocation.x) > iterRange)
                {
                    // The offset is scaled by deltaTime*speed, so this probe grows with the
                    // remaining distance: 2 units away at speed 5 with a 0.02 step gives (0.2, 0).
                    // It feeds only the collision checks; the actual step comes from MoveTowards
                    // below.
                    Vector2 moveVector = (targetLocation - transform.position) * (Time.deltaTime * speed);

                    if (!CanReachTargetPosition(moveVector, lerpFallHeightTolerance, speed))
                    {
                        _character._animator.Play(oldClip);
                        operationCompletedCallback?.Invoke(false);
                        yield break;
                    }

                    // Clips advance only after any turn finishes. The idle-to-run transition plays
                    // when enabled and there is no entry clip; the run clip plays once the entry
                    // clip is done; otherwise the entry clip plays.
                    if (_turnAnimationPlayed == true)
                    {
                        if (_playTransitionAnimation && _transitionAnimationPlayed == false && string.IsNullOrEmpty(_inAnimation) == true)
                        {
                            if (IsCurrentClipEqualTo(_idle) || IsCurrentClipEqualTo(_idlePassive) || IsCurrentClipEqualTo(_runToIdle))
                            {
                                CharacterPlayAnimation(_idleToRun);
                            }
                        }
                        else if (_locationCorrectionAnimation != null && _locationCorrectionAnimation != string.Empty && _inAnimationPlayed == true)
                        {
                            if (!IsCurrentClipEqualTo(_locationCorrectionAnimation))
                            {
                                CharacterPlayAnimation(_locationCorrectionAnimation);
                            }
                        }
                        else if (string.IsNullOrEmpty(_inAnimation) == false && _inAnimationPlayed == false)
                        {
                            if (IsCurrentClipEqualTo(_inAnimation) == false)
                            {
                                CharacterPlayAnimation(_inAnimation);
                            }
                        }
                    }

                    // MoveTowards steps a fixed speed*deltaTime and never overshoots: x=0 toward 2
                    // at speed 5 with a 0.02 step gives 0.1.
                    float xPos = Mathf.MoveTowards(transform.position.x, targetLocation.x, (Time.deltaTime * speed));
                    transform.position = new Vector3(xPos, transform.position.y, transform.position.z);
                    // Syncing pushes the new x into the physics scene so the ground-offset query
                    // below sees the moved collider before y is corrected.
                    Physics2D.SyncTransforms();

                    float yPos = transform.position.y + _character._physicsManager.GetGroundOffset();
                    transform.position = new Vector3(xPos, yPos, transform.position.z);

                    // Distance includes the y correction, so moving up or down a slope still
                    // counts as progress.
                    if (Mathf.Abs(Vector3.Magnitude(transform.position - previousPosition)) < LERPGiveUpThreshold) //if the number of frames moved is too small, that means we may be stuck on something
                    {
                        breakCount++;
                    }
                    else
                    {
                        breakCount = 0;
                    }

                    if (breakCount >= LERPGiveUpCount)
                    {
                        _character._animator.Play(oldClip);
                        operationCompletedCallback?.Invoke(false);
                        yield break;
                    }

                    previousPosition = transform.position;
                    // One step per physics update.
                    yield return new WaitForFixedUpdate();

                    if (deccelerate)
                    {
                        // Speed scales with the fraction of distance left, floored so each step
                        // still covers at least iterRange. Starting 4 away and now 1 away with
                        // startSpeed 8 gives 2, unless the floor 0.01/0.02 = 0.5 is larger.
                        float percentage = Mathf.Abs(transform.position.x - targetLocation.x) / Mathf.Abs(startPosition.x - targetLocation.x);
                        speed = Mathf.Max(percentage * startSpeed, iterRange / Time.deltaTime);
                    }
                }
            }
            else
            {
                // A teleport is checked over the full offset in one linecast rather than one
                // step's worth.
                Vector2 vec = (targetLocation - transform.position) * 1;
                if (!CanReachTargetPosition(vec, lerpFallHeightTolerance, 0, true))
                {
                    _character._animator.Play(oldClip);
                    operationCompletedCallback?.Invoke(false);
                    yield break;
                }
            }
        }

        // Reached by the moving, teleport and no-speed paths alike. When run-to-idle later
        // completes, OnAnimationCompleted plays _idle.
        if (_playTransitionAnimation)
        {
            if (IsCurrentClipEqualTo(_locationCorrectionAnimation) || IsCurrentClipEqualTo(_idleToRun) || (_playTurnAnimation && IsCurrentClipEqualTo(_runTurn)))
            {
                CharacterPlayAnimation(_runToIdle);
            }
        }

        //Snap to location
        if (successRange <= 0.01f)
        {
            Vector3 pos = transform.position;
            pos.x = location.x;
            transform.position = pos;
        }

        operationCompletedCallback?.Invoke(true);
    }

    /// <summary>
    /// Makes three physics queries that share _tempRaycastHits: a linecast toward the move
    /// direction against wall filters, a downward ray under the current center and one under the
    /// destination, each reaching half the body height plus the fall tolerance.
    /// </summary>
    bool CanReachTargetPosition(Vector2 moveVector, float lerpFallHeightTolerance, float speed, bool isTeleporting = false)
    {
        int overheadCount = 0;

        Vector2 collCenter = _character._physicsManager._bodyCollider.bounds.center;

        //check if we hit anything before continuing
        ContactFilter2D contactFilter = moveVector.x > 0 ? _character._physicsManager._rightWallContactFilter : _character._physicsManager._leftWallContactFilter;
        // ContactFilter2D is a struct, so turning off the normal-angle test affects only this
        // local copy and lets a wall hit at any angle count.
        contactFilter.useNormalAngle = false;
        if (isTeleporting == false)
        {
            overheadCount = Physics2D.Linecast(collCenter, collCenter + moveVector * ((Time.deltaTime * speed) + _character._physicsManager._bodyCollider.bounds.extents.x), contactFilter, _character._physicsManager._tempRaycastHits);
        }
        else
        {
            overheadCount = Physics2D.Linecast(collCenter, collCenter + moveVector, contactFilter, _character._physicsManager._tempRaycastHits);
        }

        //check if where I am going to move is ground
        int myCount = Physics2D.Raycast(collCenter, Vector2.down, _character._physicsManager._groundContactFilter, _character._physicsManager._tempRaycastHits, _character._physicsManager._bodyCollider.bounds.extents.y + lerpFallHeightTolerance);
        Collider2D myGroundCollider = null;
        if (myCount > 0)
        {
            // Read before the next raycast because that call writes into the same hit buffer.
            myGroundCollider = _character._physicsManager._tempRaycastHits[0].collider;
        }

        int movingCount = Physics2D.Raycast(collCenter + moveVector, Vector2.down, _character._physicsManager._groundContactFilter, _character._physicsManager._tempRaycastHits, _character._physicsManager._bodyCollider.bounds.extents.y + lerpFallHeightTolerance);

        bool pathFoundToGround = false;
        // Ground ahead counts as the same path when any hit shares a root transform with the
        // ground currently underfoot.
        if (movingCount > 0 && myGroundCollider != null)
        {
            for (int i = 0; i < movingCount; i++)
            {
                if (_character._physicsManager._tempRaycastHits[i].collider.transform.root == myGroundCollider.transform.root)
                {
                    pathFoundToGround = true;
                }
            }
        }

        // && binds tighter than ||, so this fails on any wall hit, on no ground under the
        // destination, or when the character is above y 1000 with no ground ahead sharing a root
        // with the current ground.
        if (_character.transform.position.y > 1000f && !pathFoundToGround || overheadCount > 0 || movingCount == 0)
        {
            return false;
        }

        return true;
    }

    bool ShouldTeleport(Vector2 targetLocation)
    {
        // Converting to Vector2 drops z, so only the x and y distance is compared.
        return Vector2.Distance(transform.position, targetLocation) < _maxDistanceForTeleport;
    }

    public void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == _inAnimation)
        {
            _inAnimationPlayed = true;
        }

        if (_playTransitionAnimation)
        {
            if (clip.name == _idleToRun)
            {
                _transitionAnimationPlayed = true;
            }
            else if (clip.name == _runToIdle)
            {
                // Finishing run-to-idle chains straight into the idle clip.
                CharacterPlayAnimation(_idle);
            }
        }

        if (_playTurnAnimation)
        {
            if (clip.name == _runTurn)
            {
                _turnAnimationPlayed = true;
            }
        }
    }

    public bool IsCurrentClipEqualTo(string animation)
    {
        // Compares clip objects, not names, so two clips with equal names on different animators
        // do not match.
        return _character._animator.CurrentClip == _character._animator.GetClipByName(animation);
    }

    /// <summary>
    /// An empty or null name is ignored silently; a name with no clip is logged instead of played.
    /// </summary>
    public void CharacterPlayAnimation(string animation, int frame = 0)
    {
        if (!string.IsNullOrEmpty(animation))
        {
            var animClip = _character._animator.GetClipByName(animation);

            if (animClip != null)
            {
                _character._animator.PlayFromFrame(animClip, frame);
            }
            else
            {
                Debug.LogError("Trying to pay animation " + animation + " but it doesn't exist for character " + _character.name);
            }
        }
    }
}
