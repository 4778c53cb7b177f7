/*
 * Base for timed steps run by a PlaySequence. Subclasses call StartSequence when they begin and
 * EndSequence when they finish, which raises SequenceCompleted. WaitForSequentiableEnd lets a
 * coroutine yield until a step finishes.
 */
using UnityEngine;
using System.Collections;

public class SequentiableBehaviour : MonoBehaviour {
	public delegate void SequenceCompletedHandler(SequentiableBehaviour self);
	public event SequenceCompletedHandler SequenceCompleted;
	public PlaySequence caller { get; private set; }
	private bool _isActive;

	public bool isActive {
		get { return _isActive; }
	}
	
	public void Register(PlaySequence parent){
		caller = parent;
	}
	
	public void StartSequence () {
		_isActive = true;
	}
	
	protected virtual void EndSequence () {
		// The event is raised only while active, so repeated EndSequence calls after one start
		// notify only once.
		if (_isActive && SequenceCompleted != null) {
			SequenceCompleted(this);
		}
		_isActive = false;
	}

	protected virtual void EndSequenceEndOfFrame()
	{
		StartCoroutine(EndSequenceEndOfFrameCoroutine());
	}

	IEnumerator EndSequenceEndOfFrameCoroutine()
	{
		yield return new WaitForEndOfFrame();
		EndSequence();
	}
}

public class WaitForSequentiableEnd : CustomYieldInstruction
{
	SequentiableBehaviour _sequentiable;

    public override bool keepWaiting {
        get{
			// Returns at once if the step was never started or has already ended.
			return _sequentiable.isActive;
		}

    }

	public WaitForSequentiableEnd(SequentiableBehaviour sequentiable)
	{
		_sequentiable = sequentiable;
	}
}
