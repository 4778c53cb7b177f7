/*
 * Plays one clip on the Animation component of _animatedObject and ends the sequence after _loops
 * passes, or replays forever when _loops is 0. Enabling starts the sequence and sets
 * _hasJustStarted. Each Update then either starts the clip, waits for it to stop, or counts a
 * finished pass and replays or ends.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class UnityAnimationSequence : SequentiableBehaviour
{
    [Tooltip("If set to 1, animation will only play once. If set to 0, animation will loop indefinitely. If set to 2 or more, animation will loop the set amount.")]
    public int _loops = 1;
    public GameObject _animatedObject;
    public bool _stopAtFirstFrame;
    public bool _useAnimationClipByReference;
    public string _animationName;
    public AnimationClip _clip;
    private int _currentLoops;
    private Animation _anim;
    private bool _hasJustStarted;

    private void OnEnable()
    {
        this._currentLoops = 0;
        // The component is looked up on every enable, so _animatedObject must carry an Animation
        // component by then.
        this._anim = this._animatedObject.GetComponent<Animation>();
        this._hasJustStarted = true;
        base.StartSequence();
    }
	
    private void Update()
    {
        if (this._hasJustStarted)
        {
            if (this._useAnimationClipByReference)
            {
                // A referenced clip is registered under its own name the first time, so later
                // plays find it.
                if (this._anim.GetClip(this._clip.name) == null)
                {
                    this._anim.AddClip(this._clip, this._clip.name);
                }
                this._anim.Play(this._clip.name, PlayMode.StopAll);
            }
            else
            {
                this._anim.Play(this._animationName, PlayMode.StopAll);
            }
            this._hasJustStarted = false;
        }
        else if (!this._anim.isPlaying)
        {
            if (this._loops == 0)
            {
                this._hasJustStarted = true;
            }
            else
            {
                this._currentLoops++;
                // With _loops 3, passes 1 and 2 lead to a replay and pass 3 to EndSequence, so the
                // clip plays three times.
                if (this._currentLoops < this._loops)
                {
                    this._hasJustStarted = true;
                }
                else
                {
                    base.EndSequence();
                }
            }
        }
        else if (this._stopAtFirstFrame && this._anim.isPlaying)
        {
            this._anim.Stop();
        }
    }
}
