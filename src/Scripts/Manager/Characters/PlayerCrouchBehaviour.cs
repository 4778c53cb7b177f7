/*
 * Crouch behaviour for both the player and the cat, told apart by their tags. Entry picks either a
 * crouch-in transition or the crouch loop, depending on the previous behaviour's animation. An
 * override table can then replace the choice. For the player, it enables a hug interaction object
 * while the cat is grounded and off a ladder. Releasing down hides that object and ends the
 * crouch.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCrouchBehaviour : BaseBehaviour
{
    public BehaviourAnimation _crouchIn;

    public BehaviourAnimation _catHug;

    [TooltipAttribute("Animation wih a priority under 0 will be more important than the turn animation")]
    public List<AnimationOverride> _inAnimationOverrides = new List<AnimationOverride>();
    private bool _canCrouch;
    private BehaviourAnimation _defaultAnimation;
    private Character _cat;
    public GameObject _hugInputInteraction;
    private PlayerInteractBehaviour _playerInteractBehaviour;
    private float _lastExecutionTime;

    protected override void Awake()
    {
        _cat = GameUtil.CatObject.GetComponent<Character>();
        _defaultAnimation = _animation;
        base.Awake();
    }

    protected override void TerminateInternal()
    {
        _lastExecutionTime = Time.timeSinceLevelLoad;
        base.TerminateInternal();
    }

    protected override void InitiateInternal()
    {
        if (_manager._lastBehaviour != null)
        {
            if (_manager._character.gameObject.CompareTag("Cat"))
            {
                // The cat skips the crouch-in clip when it was already showing the crouch loop.
                if (_manager._lastBehaviour._animation != _defaultAnimation)
                {
                    _isTransitionAnim = true;
                    _animation = _crouchIn;    
                }
            }
            else if (_manager._character.gameObject.CompareTag("Player"))
            {
                // Coming from the Interact behaviour's cat-hug animation, the player goes straight
                // to the crouch loop.
                if (_manager._lastBehaviour == _manager._behaviours.Find(p => p.name == "Interact") && _manager._lastBehaviour._animation == _catHug)
                {
                    _animation = _defaultAnimation;
                    _isTransitionAnim = false;
                }
                else
                {
                    _isTransitionAnim = true;
                    _animation = _crouchIn;
                }
            }
            AnimationOverride animationOverride = null;
            // Overrides are skipped when the previous crouch ended under 0.05 s ago, so a quick
            // re-crouch keeps the plain choice.
            if (Time.timeSinceLevelLoad - _lastExecutionTime > 0.05f)
                animationOverride =
                    _inAnimationOverrides.Find(p => p.fromAnimation == _manager._lastBehaviour._animation);
            if (animationOverride != null)
                _animation = animationOverride.overrideAnimation;
        }
    }
    
    public override bool CanExecute()
    {
        // Crouch needs the stick held more than 0.6 downward with x exactly 0, and not on a
        // ladder. _canCrouch is cached for ExecuteInternal.
        _canCrouch = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y < -0.6f && controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x == 0 && !_manager.HasBehaviourFlags(BehaviourFlag.ON_LADDER);
        return base.CanExecute() && _canCrouch;
    }

    protected override void ExecuteInternal()
    {
        // Once down is released, the player's hug interaction is hidden before ending, so it does
        // not stay active after the crouch.
        if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y >= 0)
        {
            if (_manager._character.gameObject.CompareTag("Player"))
            {
                _hugInputInteraction.SetActive(false);
            }
            Terminate();
        }
        else if (_canCrouch && _manager._character.gameObject.CompareTag("Player") && !_hugInputInteraction.activeSelf && !_cat._behaviourManager.HasBehaviourFlags(BehaviourFlag.ON_LADDER) && _cat._physicsManager.isGrounded)
        {
            _hugInputInteraction.SetActive(true);
        }
        base.ExecuteInternal();
    }
    
    protected override void AnimationComplete()
    {
        if (_isTransitionAnim)
        {
            // When the crouch-in clip finishes, the crouch loop takes over.
            _isTransitionAnim = false;
            _animation = _defaultAnimation;
        }
        else
        {
            base.AnimationComplete();
        }
    }
}
