/*
 * Base of the behaviours a BehaviourManager holds for a character: Initiate starts one, Execute
 * advances it each step and Terminate ends it, while subclasses fill in the Internal hooks. It
 * shares the facing direction with its manager through lastActiveDirection, flips the sprite to
 * match, and plays its configured clip unless the manager has taken animation control. While
 * executing it listens to the animator to end on animation completion when asked. It also tracks
 * sound loops started and stopped by animation events, so they can be stopped together.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseBehaviour : MonoBehaviour
{
    public int _priority;
    public int _subPriority;
    public BehaviourAnimation _animation = new BehaviourAnimation();
    public bool _terminateOnAnimationEnd;
    public string _turnAnimationName = "Turn";

    [HideInInspector]
    public BehaviourManager _manager;

    protected RigidbodyProxy _rbProxy;
    protected GameObject _objectRoot;
    protected Vector2 _direction;
    protected Vector2 _lastActiveDirection = Vector2.right;
    protected bool _isExecuting;
    protected bool _isTransitionAnim;
    protected bool _restartAnim;

    /// <summary>
    /// Names of loops started by PlayLoop animation events and not yet stopped by StopLoop;
    /// StopAllSoundLoops stops and clears them.
    /// </summary>
    private readonly HashSet<string> _soundLoops = new HashSet<string>();

    /// <summary>
    /// Every access goes through ResolveManager, which calls the manager's Setup each time.
    /// </summary>
    protected tk2dSpriteAnimator _animator
    {
        get { return ResolveManager()._animator; }
    }

    protected tk2dBaseSprite _sprite
    {
        get { return _animator != null ? _animator.Sprite : null; }
    }

    protected BaseController controller
    {
        get { return _manager._controller; }
    }

    public Vector2 LastActiveDirection
    {
        get { return _lastActiveDirection; }
        set { _lastActiveDirection = value; }
    }

    internal bool isExecuting
    {
        get { return _isExecuting; }
    }

    protected virtual void Awake()
    {
        ResolveManager();
        // The root is the character's object when the manager has a character, otherwise the
        // manager's own object.
        _objectRoot = _manager._character != null ? _manager._character.gameObject : _manager.gameObject;
        PhysicsManager physics = _manager.physicsManager;
        if (physics != null)
        {
            // Uses the physics manager's rigidbody, or one found above it; without a physics
            // manager _rbProxy stays null and the default ExecuteInternal does nothing.
            _rbProxy = new RigidbodyProxy(physics, physics._rigidBody != null ? physics._rigidBody : physics.GetComponentInParent<Rigidbody2D>());
        }
    }

    private BehaviourManager ResolveManager()
    {
        if (_manager == null)
        {
            _manager = GetComponentInParent<BehaviourManager>();
        }
        _manager.Setup();
        return _manager;
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    internal void Initiate()
    {
        _isExecuting = true;
        // A zero manager direction keeps this behaviour's own facing, which starts as right.
        if (_manager.lastActiveDirection != Vector2.zero)
        {
            _lastActiveDirection = _manager.lastActiveDirection;
        }
        // Set before the hooks so that UpdateAnimation below restarts the clip from frame 0 even
        // when it is already the current clip.
        _restartAnim = ShouldRestartOnInitialize();
        if (_animator != null)
        {
            // Subscribed here and removed in Terminate, so the handlers are attached only while
            // executing.
            _animator.AnimationCompleted += OnAnimatorCompleted;
            _animator.AnimationEventTriggered += OnAnimatorEvent;
        }
        InitiateInternal();
        // InitiateInternal may have called Terminate, in which case direction and animation are
        // left alone.
        if (_isExecuting)
        {
            UpdateSpriteDirection();
            UpdateAnimation();
        }
    }

    internal void Execute()
    {
        ExecuteInternal();
        if (!_isExecuting)
        {
            return;
        }
        // A behaviour turning through its turn clip faces its new direction as the clip plays, and is done turning with it.
        tk2dSpriteAnimationClip clip = _animator != null && _animation != null ? _animator.GetClipById(_animation.clipId) : null;
        // Only horizontal input turns: a direction with x of 0 keeps the previous facing, so (0,
        // 1) leaves a right-facing sprite facing right.
        if ((CanTurn() || clip != null && clip.name == _turnAnimationName) && _direction.x != 0)
        {
            _lastActiveDirection = _direction;
        }
        // Written back every step so the next behaviour to start inherits this facing.
        _manager.lastActiveDirection = _lastActiveDirection;
        UpdateSpriteDirection();
        UpdateAnimation();
    }

    public void Terminate()
    {
        if (!_isExecuting)
        {
            return;
        }
        _isExecuting = false;
        if (_animator != null)
        {
            _animator.AnimationCompleted -= OnAnimatorCompleted;
            _animator.AnimationEventTriggered -= OnAnimatorEvent;
        }
        TerminateInternal();
        // TerminateInternal runs after the handlers are removed, so it gets no animator callbacks;
        // the facing is then handed back to the manager.
        _manager.lastActiveDirection = _lastActiveDirection;
    }

    public void Interrupt()
    {
        Terminate();
    }

    protected virtual void InitiateInternal()
    {
    }

    protected virtual void ExecuteInternal()
    {
        if (_rbProxy == null)
        {
            return;
        }
        Vector2 velocity = _rbProxy.velocity;
        // By default this brakes horizontal speed by 70 per second, e.g. from 7 to a stop in 0.1
        // s, and removes upward speed unless AllowUpwardMomentum allows it.
        velocity.x = Mathf.MoveTowards(velocity.x, 0f, GetDeccelerationSpeed() * Time.deltaTime);
        if (!AllowUpwardMomentum())
        {
            velocity.y = Mathf.Min(velocity.y, 0f);
        }
        _manager.physicsManager.ChangeVelocityInternal(velocity);
    }

    protected virtual void TerminateInternal()
    {
    }

    protected virtual void AnimationComplete()
    {
        if (_terminateOnAnimationEnd)
        {
            Terminate();
        }
    }

    protected virtual void EventTriggered(string eventName, string eventArg)
    {
    }

    protected virtual float GetDeccelerationSpeed()
    {
        return 70f;
    }

    protected virtual bool AllowUpwardMomentum()
    {
        return false;
    }

    public virtual bool CanExecute()
    {
        return true;
    }

    public virtual bool CanBeInterrupted()
    {
        return true;
    }

    public virtual bool CanTurn()
    {
        return _manager._canTurn;
    }

    public virtual bool ShouldRestartOnInitialize()
    {
        return true;
    }

    public virtual void UpdateAnimation()
    {
        if (_animator == null || _animation == null || _manager.animationControlTaken)
        {
            return;
        }
        tk2dSpriteAnimationClip clip = _animator.GetClipById(_animation.clipId);
        // Replays only when a restart is pending or another clip is showing, so an unchanged clip
        // keeps running between steps; the restart request is cleared once this check runs.
        if (clip != null && (_restartAnim || _animator.CurrentClip != clip))
        {
            _animator.PlayFromFrame(clip, 0);
        }
        _restartAnim = false;
    }

    public virtual void UpdateSpriteDirection()
    {
        // The sprite is flipped when facing left; an x of 0 leaves the flip as it was.
        if (_sprite != null && _lastActiveDirection.x != 0 && !_manager.animationControlTaken)
        {
            _sprite.FlipX = _lastActiveDirection.x < 0;
        }
    }

    protected void StopAllSoundLoops()
    {
        // Without a character audio manager the loops are only forgotten, not stopped.
        AudioManager audio = _manager._character != null ? _manager._character._audioManager : null;
        foreach (string loop in _soundLoops)
        {
            if (audio != null)
            {
                audio.StopLoop(loop);
            }
        }
        _soundLoops.Clear();
    }

    private void OnAnimatorCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Completion is ignored while the manager has taken animation control.
        if (_isExecuting && !_manager.animationControlTaken)
        {
            AnimationComplete();
        }
    }

    private void OnAnimatorEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame, string eventInfo)
    {
        if (!_isExecuting || string.IsNullOrEmpty(eventInfo))
        {
            return;
        }
        // The event text splits at the first colon into name and argument, so "PlayLoop:Steps"
        // gives PlayLoop and Steps; text with no colon has an empty argument, and later colons
        // stay in the argument.
        int separator = eventInfo.IndexOf(':');
        string eventName = separator < 0 ? eventInfo : eventInfo.Substring(0, separator);
        string eventArg = separator < 0 ? string.Empty : eventInfo.Substring(separator + 1);
        if (eventName == "PlayLoop")
        {
            _soundLoops.Add(eventArg);
        }
        else if (eventName == "StopLoop")
        {
            _soundLoops.Remove(eventArg);
        }
        EventTriggered(eventName, eventArg);
    }
}
