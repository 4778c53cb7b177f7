/*
 * Runs one frame of a two-person saw minigame. Each character's push or pull action is combined
 * into a saw motion, which moves a clamped saw offset, builds or relaxes tension, and drives
 * animations, a position bar, sound, particles and saw steps on the tree. Subclasses supply only
 * GetSawAction. OnStateUpdate calls UpdateSaw before UpdateTension and UpdateVisuals because those
 * two read the offset and flags it sets, and it updates _lastSawMotion last so UpdateVisuals can
 * compare the old motion with the new one. The state leaves on the success trigger once the tree
 * is no longer intact, or on the failure trigger once tension reaches 1.
 */
using UnityEngine;
using Random=UnityEngine.Random;

public abstract class BaseSawingState : BaseWoodcuttingMinigameState
{
    protected enum SawMotion
    {
        Left,
        Neutral,
        Right
    }

    protected enum SawAction
    {
        Pushing,
        Pulling,
        None
    }

    [Tooltip("The perceived width of the saw. The saw will travel at most half this width in either direction")]
    public float _maxSawWidth;

    /// <summary>
    /// Units per second that interpolatedEverlightPosition moves toward targetEverlightPosition in
    /// UpdateVisuals.
    /// </summary>
    public float _barFollowRate;

    public string _successTrigger;

    public string _failureTrigger;

    [Space(10)]
    [Header("Animations")]
    public string _sawingStella;

    public string _catIdle;

    public string _catIdleToLeft;

    public string _catIdleToRight;

    public string _catLeftToIdle;

    public string _catRightToIdle;

    public string _catLeftToRight;

    public string _catRightToLeft;

    private float _currentSawXOffset;
    private float _originalCatX;
    /// <summary>
    /// Distance the saw must travel from _lastStrokeXOffset before a stroke counts; set on enter to
    /// _strokeZone times _maxSawWidth.
    /// </summary>
    private float _strokeDistance;
    /// <summary>
    /// Offset where the current stroke began; compared with the current offset whenever the motion
    /// changes or the saw hits a limit.
    /// </summary>
    private float _lastStrokeXOffset;
    private float _lastSawXOffset;
    /// <summary>
    /// _tensionBuilding and _opposite are set by UpdateSaw and read by UpdateTension in the same
    /// frame.
    /// </summary>
    private bool _tensionBuilding;
    private bool _opposite;
    /// <summary>
    /// True only in frames where UpdateSaw clamped the offset to a limit.
    /// </summary>
    private bool _sawAtMaxRange;

    private tk2dSpriteAnimationClip _mainCharacterSawClip;
    private tk2dSpriteAnimationClip _catIdleClip;
    private tk2dSpriteAnimationClip _catIdleToLeftClip;
    private tk2dSpriteAnimationClip _catIdleToRightClip;
    private tk2dSpriteAnimationClip _catLeftToIdleClip;
    private tk2dSpriteAnimationClip _catRightToIdleClip;
    private tk2dSpriteAnimationClip _catLeftToRightClip;
    private tk2dSpriteAnimationClip _catRightToLeftClip;

    private SawAction _mainCharSawAction = SawAction.None;
    private SawAction _otherCharSawAction = SawAction.None;
    private SawMotion _lastSawMotion = SawMotion.Neutral;
    private SawMotion _currentSawMotion = SawMotion.Neutral;

    private Transform _catClipTo;

    /// <summary>
    /// Returns the character's push, pull or no action for this frame; called for both characters
    /// at the start of each OnStateUpdate.
    /// </summary>
    protected abstract SawAction GetSawAction(Character character);

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Example: _strokeZone 0.3 and _maxSawWidth 2 give a stroke distance of 0.6.
        _strokeDistance = woodcuttingMinigame._strokeZone * _maxSawWidth;
        woodcuttingMinigame.currentTension = 0.0f;
        _lastStrokeXOffset = 0.0f;
        _currentSawXOffset = 0.0f;
        _tensionBuilding = false;
        _originalCatX = woodcuttingMinigame.otherCharacter.transform.position.x;
        _mainCharacterSawClip = woodcuttingMinigame.mainCharacter._animator.GetClipByName(_sawingStella);
        _catIdleClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catIdle);
        _catIdleToLeftClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catIdleToLeft);
        _catIdleToRightClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catIdleToRight);
        _catLeftToIdleClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catLeftToIdle);
        _catRightToIdleClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catRightToIdle);
        _catLeftToRightClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catLeftToRight);
        _catRightToLeftClip = woodcuttingMinigame.otherCharacter._animator.GetClipByName(_catRightToLeft);
        _currentSawMotion = SawMotion.Neutral;
        _lastSawMotion = SawMotion.Neutral;
        // The main character's animator is paused because UpdateVisuals picks its frame from the
        // saw offset instead of letting the clip play on.
        woodcuttingMinigame.mainCharacter._animator.Pause();
        woodcuttingMinigame.otherCharacter._animator.Play(_catIdleClip);
        GameUtil.DynamicHintSystem.ActivateHint(HintType.WOODCUTTING_TUTORIAL);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Resume all animation as saw motion no longer impacts tree state.
        woodcuttingMinigame.mainCharacter._animator.Resume();
        // Centering the offset before UpdateVisuals leaves the main character on the middle frame
        // of the saw clip, since offset 0 normalizes to 0.5.
        _currentSawXOffset = 0.0f;
        woodcuttingMinigame.currentTension = 0.0f;
        UpdateVisuals();
        GameUtil.DynamicHintSystem.CancelHint(HintType.WOODCUTTING_TUTORIAL);
    }

    /// <summary>
    /// Swaps Pushing and Pulling and keeps None, so a mirrored partner produces motion whenever the
    /// other side acts.
    /// </summary>
    private SawAction GetInverseSawAction(SawAction action)
    {
        switch (action)
        {
            case SawAction.Pulling:
            {
                return SawAction.Pushing;
            }
            case SawAction.Pushing:
            {
                return SawAction.Pulling;
            }
            default:
            {
                return SawAction.None;
            }
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        _mainCharSawAction = GetSawAction(woodcuttingMinigame.mainCharacter);
        _otherCharSawAction = GetSawAction(woodcuttingMinigame.otherCharacter);

        // If a character is not player controlled, use actions of uncontrolled character to control the controlled character.
        if (!woodcuttingMinigame.mainCharacter._controller.IsPlayerControlled())
        {
            // When neither character is player-controlled, only this branch runs, so the main
            // character mirrors the other.
            _mainCharSawAction = GetInverseSawAction(_otherCharSawAction);
        }
        else if (!woodcuttingMinigame.otherCharacter._controller.IsPlayerControlled())
        {
            _otherCharSawAction = GetInverseSawAction(_mainCharSawAction);
        }

        _currentSawMotion = GetMotionFromSawActions(_mainCharSawAction, _otherCharSawAction);
        UpdateSaw();
        UpdateTension();
        UpdateVisuals();

        if (!woodcuttingMinigame._tree.intact)
        {
            animator.SetTrigger(_successTrigger);
        }

        // Tension is clamped to 0..1 in UpdateTension, so this fires only once it has reached
        // exactly 1; the penalty is added to the distance traveled before the state leaves.
        if (woodcuttingMinigame.currentTension >= 1.0f)
        {
            woodcuttingMinigame._sawDistanceTraveled += woodcuttingMinigame._failurePenalty;
            animator.SetTrigger(_failureTrigger);
        }

        // Updated only after UpdateVisuals, which compares it with the current motion to pick
        // transition clips and detect strokes.
        _lastSawMotion = _currentSawMotion;
    }

    /// <summary>
    /// Applies the saw's visual and audio effects for one frame and also reports completed strokes
    /// to the tree.
    /// </summary>
    private void UpdateVisuals()
    {
        if (_mainCharacterSawClip != null)
        {
            // Maps the offset from -w/2..w/2 to 0..1 and then to a frame index. Example:
            // _maxSawWidth 2 and offset 0.5 give (0.5 + 1) / 2 = 0.75; with 8 frames, frameMax is
            // 7 and the frame is RoundToInt(5.25) = 5, or frame 2 from 0.25 when the sprite is
            // flipped.
            int frameMax = _mainCharacterSawClip.frames.Length - 1;
            float rangeStart = -_maxSawWidth / 2f;
            float rangeEnd = _maxSawWidth / 2f;
            float curSawXOffset = _currentSawXOffset;
            curSawXOffset -= rangeStart;
            float rangeTotalLength = rangeEnd - rangeStart;
            float normalized = curSawXOffset / rangeTotalLength;
            if (woodcuttingMinigame.mainCharacter._animator.Sprite.FlipX)
            {
                normalized = 1.0f - normalized;
            }
            int nextFrame = Mathf.RoundToInt(normalized * (float)frameMax);
            woodcuttingMinigame.mainCharacter._animator.PlayFromFrame(_mainCharacterSawClip.name, nextFrame);
        }

        // When the other character's sprite is not flipped, flipCat is true and the left and right
        // clips are used as named; otherwise every left and right clip is swapped.
        bool flipCat = !woodcuttingMinigame.otherCharacter._animator.Sprite.FlipX;

        // Play motion clips.
        if (_lastSawMotion != _currentSawMotion)
        {
            if (_lastSawMotion == SawMotion.Neutral)
            {
                if (_currentSawMotion == SawMotion.Left)
                {
                    if (flipCat)
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catIdleToLeftClip);
                    }
                    else
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catIdleToRightClip);
                    }
                }
                else if (_currentSawMotion == SawMotion.Right)
                {
                    if (flipCat)
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catIdleToRightClip);
                    }
                    else
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catIdleToLeftClip);
                    }
                }
            }
            else if (_lastSawMotion == SawMotion.Left)
            {
                if (_currentSawMotion == SawMotion.Neutral)
                {
                    if (flipCat)
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catLeftToIdleClip);
                    }
                    else
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catRightToIdleClip);
                    }
                }
                else if (_currentSawMotion == SawMotion.Right)
                {
                    if (flipCat)
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catLeftToRightClip);
                    }
                    else
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catRightToLeftClip);
                    }
                }
            }
            else if (_lastSawMotion == SawMotion.Right)
            {
                if (_currentSawMotion == SawMotion.Neutral)
                {
                    if (flipCat)
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catRightToIdleClip);
                    }
                    else
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catLeftToIdleClip);
                    }
                }
                else if (_currentSawMotion == SawMotion.Left)
                {
                    if (flipCat)
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catRightToLeftClip);
                    }
                    else
                    {
                        woodcuttingMinigame.otherCharacter._animator.Play(_catLeftToRightClip);
                    }
                }
            }
        }
        // If last frame acted at max range.
        else if (_sawAtMaxRange)
        {
            // If moving left or about to move left.
            if (woodcuttingMinigame.otherCharacter._animator.CurrentClip == _catIdleToLeftClip ||
                woodcuttingMinigame.otherCharacter._animator.CurrentClip == _catRightToLeftClip)
            {
                woodcuttingMinigame.otherCharacter._animator.Play(_catLeftToIdleClip);
            }

            // If moving right or about to move right.
            if (woodcuttingMinigame.otherCharacter._animator.CurrentClip == _catIdleToRightClip ||
                woodcuttingMinigame.otherCharacter._animator.CurrentClip == _catLeftToRightClip)
            {
                woodcuttingMinigame.otherCharacter._animator.Play(_catRightToIdleClip);
            }
        }

        // The bar target is 0 for Left and 1 for Right. In Neutral it is 0.5 when both actions
        // match; otherwise one side is idle, and the target leans a quarter toward the side the
        // pending motion would take.
        if (_currentSawMotion == SawMotion.Left)
        {
            woodcuttingMinigame.targetEverlightPosition = 0.0f;
        }
        else if (_currentSawMotion == SawMotion.Right)
        {
            woodcuttingMinigame.targetEverlightPosition = 1.0f;
        }
        else
        {
            float flip = (woodcuttingMinigame.mainCharacter._animator.Sprite.FlipX ? -1.0f : 1.0f);
            if (_mainCharSawAction == _otherCharSawAction)
            {
                woodcuttingMinigame.targetEverlightPosition = 0.5f;
            }
            else if ((_mainCharSawAction == SawAction.Pulling || _otherCharSawAction == SawAction.Pushing))
            {
                woodcuttingMinigame.targetEverlightPosition = 0.5f - (flip * 0.25f);
            }
            else
            {
                woodcuttingMinigame.targetEverlightPosition = 0.5f + (flip * 0.25f);
            }
            
        }

        // Mathf.Sign returns 1 for zero, so an exact match nudges the position up and the
        // overshoot check then snaps it back. Example: target 1, position 0.9, rate 2 and
        // deltaTime 0.1 give 1.1, which is clamped to 1.
        float sign = Mathf.Sign(woodcuttingMinigame.targetEverlightPosition - woodcuttingMinigame.interpolatedEverlightPosition) * _barFollowRate;
        
        woodcuttingMinigame.interpolatedEverlightPosition += sign * Time.deltaTime;

        if (sign < 0.0f && woodcuttingMinigame.interpolatedEverlightPosition < woodcuttingMinigame.targetEverlightPosition ||
            sign > 0.0f && woodcuttingMinigame.interpolatedEverlightPosition > woodcuttingMinigame.targetEverlightPosition)
        {
            woodcuttingMinigame.interpolatedEverlightPosition = woodcuttingMinigame.targetEverlightPosition;
        }

        // A stroke is judged when the motion changes or the saw hits a limit. If the saw moved
        // more than _strokeDistance from where the stroke began, the tree gets one step, signed 1
        // when the last motion was Left and -1 otherwise. Example: stroke distance 0.6, a start at
        // -1 and a reversal at 0.2 give 1.2, so it counts.
        if (_lastSawMotion != _currentSawMotion || _sawAtMaxRange)
        {
            if (Mathf.Abs(_currentSawXOffset - _lastStrokeXOffset) > _strokeDistance)
            {
                woodcuttingMinigame._tree.SawStep(_lastSawMotion == SawMotion.Left ? 1 : -1);
                GameUtil.DynamicHintSystem.CancelHint(HintType.WOODCUTTING_TUTORIAL);
            }
            // At the limit the stroke origin becomes the clamped offset, so holding against the
            // limit on later frames measures zero and adds no more steps.
            if (_sawAtMaxRange)
            {
                _lastStrokeXOffset = _currentSawXOffset;
            }
            else
            {
                // On a change of motion the origin is the previous frame's offset, where the
                // reversal began.
                _lastStrokeXOffset = _lastSawXOffset;
            }
        }
        
        // If moving.
        if ((_currentSawMotion == SawMotion.Left || _currentSawMotion == SawMotion.Right) && !_sawAtMaxRange)
        {
            // Check if we only started moving.
            if (_currentSawMotion != _lastSawMotion)
            {
                // The sound follows only the main character's action and plays once, on the first
                // frame of a movement.
                if (_mainCharSawAction == SawAction.Pushing)
                {
                    woodcuttingMinigame._tree._audioManager.PlaySound("Woodcutting_Saw_Push");
                }
                else
                {
                    woodcuttingMinigame._tree._audioManager.PlaySound("Woodcutting_Saw_Pull");
                }
            }
            woodcuttingMinigame._sawDustParticles.Play();
            woodcuttingMinigame._screenShake.gameObject.SetActive(true);
        }
        else
        {
            // Particles and screen shake stop whenever the saw is still or pressed against a
            // limit.
            woodcuttingMinigame._sawDustParticles.Stop();
            woodcuttingMinigame._screenShake.gameObject.SetActive(false);
        }

        // These objects follow the other character's action relative to its facing; when its
        // action is None, neither block runs and the objects keep their last state.
        if (((_otherCharSawAction == SawAction.Pushing && flipCat) ||
            (_otherCharSawAction == SawAction.Pulling && !flipCat)))
        {
            foreach (GameObject go in woodcuttingMinigame._enabledWhileCatPushingRight)
            {
                go.SetActive(true);
            } 
            foreach (GameObject go in woodcuttingMinigame._enabledWhileCatPushingLeft)
            {
                go.SetActive(false);
            } 
        }

        if (((_otherCharSawAction == SawAction.Pulling && flipCat) ||
            (_otherCharSawAction == SawAction.Pushing && !flipCat)))
        {
            foreach (GameObject go in woodcuttingMinigame._enabledWhileCatPushingRight)
            {
                go.SetActive(false);
            } 
            foreach (GameObject go in woodcuttingMinigame._enabledWhileCatPushingLeft)
            {
                go.SetActive(true);
            } 
        }
    }

    /// <summary>
    /// Moves the saw for one frame or, when it is not moving, decides how tension builds.
    /// </summary>
    private void UpdateSaw()
    {
        _sawAtMaxRange = false;
        if (_currentSawMotion == SawMotion.Left || _currentSawMotion == SawMotion.Right)
        {
            float sign = _currentSawMotion == SawMotion.Left ? -1.0f : 1.0f;
            _lastSawXOffset = _currentSawXOffset;
            _currentSawXOffset += sign * woodcuttingMinigame._sawSpeed * Time.deltaTime;
            // Example: _maxSawWidth 2, offset 0.95, speed 1, deltaTime 0.1 and Right give 1.05,
            // which is clamped to 1 and flags max range; only the 0.05 actually moved is added to
            // the distance traveled.
            if (Mathf.Abs(_currentSawXOffset) > _maxSawWidth / 2.0f)
            {
                _currentSawXOffset = sign * _maxSawWidth / 2.0f;
                _sawAtMaxRange = true;
            }
            _tensionBuilding = false;
            woodcuttingMinigame._sawDistanceTraveled += Mathf.Abs(_currentSawXOffset - _lastSawXOffset);
            return;
        }

        if (_mainCharSawAction == SawAction.None && _otherCharSawAction == SawAction.None)
        {
            _tensionBuilding = false;
            return;
        }

        // Reaching this point means the motion is Neutral but at least one character acts, which
        // happens only when the actions match or one side is None.
        _tensionBuilding = true;

        // Matching actions, both pushing or both pulling, set _opposite and build tension at the
        // fast rate; one idle side builds it at the slow rate.
        if (_mainCharSawAction == _otherCharSawAction)
        {
            _opposite = true;
        }
        else
        {
            _opposite = false;
        }
    }

    /// <summary>
    /// Lowers tension while the saw moves or nobody acts, otherwise raises it, then clamps it to
    /// 0..1. Example: a fast rate of 2 per second takes tension from 0 to 1, and so to failure, in
    /// half a second.
    /// </summary>
    private void UpdateTension()
    {
        if (!_tensionBuilding)
        {
            woodcuttingMinigame.currentTension -= woodcuttingMinigame._tensionDecayRate * Time.deltaTime;
        }
        else
        {
            if (_opposite)
            {
                woodcuttingMinigame.currentTension += woodcuttingMinigame._tensionFastBuildRate * Time.deltaTime;
            }
            else
            {
                woodcuttingMinigame.currentTension += woodcuttingMinigame._tensionSlowBuildRate * Time.deltaTime;
            }
        }	
        woodcuttingMinigame.currentTension = Mathf.Clamp01(woodcuttingMinigame.currentTension);
    }

    /// <summary>
    /// Only a pull against a push moves the saw, and the screen direction depends on whether the
    /// main character's sprite is flipped; any other pair, including one with None, is Neutral.
    /// </summary>
    private SawMotion GetMotionFromSawActions(SawAction mainCharAction, SawAction otherCharAction)
    {
        bool faceRight = !woodcuttingMinigame.mainCharacter._animator.Sprite.FlipX;

        if (mainCharAction == SawAction.Pulling && otherCharAction == SawAction.Pushing)
        {
            return faceRight ? SawMotion.Left : SawMotion.Right;
        }
        else if (mainCharAction == SawAction.Pushing && otherCharAction == SawAction.Pulling)
        {
            return faceRight ? SawMotion.Right : SawMotion.Left;
        }
        else
        {
            return SawMotion.Neutral;
        }
    }
}
