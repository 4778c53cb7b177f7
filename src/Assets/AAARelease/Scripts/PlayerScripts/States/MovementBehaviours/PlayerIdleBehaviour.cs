/*
 * Idle state that decelerates at a fixed rate. After a random wait between _idleBreakMin and
 * _idleBreakMax seconds, it swaps in one of the _idleBreaks animations, avoiding a repeat of the
 * previous one when there are several.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerIdleBehaviour : IdleBehaviour 
{
	public float _deccelerationSpeed = 70.0f;

	public float _idleBreakMin = 5.0f;
	public float _idleBreakMax = 10.0f;
	public List<BehaviourAnimation> _idleBreaks = new List<BehaviourAnimation>();
	private BehaviourAnimation _lastIdleBreak = new BehaviourAnimation();
	private float _idleBreakTimer;

	protected override void InitiateInternal()
	{
		_idleBreakTimer = Random.Range(_idleBreakMin, _idleBreakMax);
		base.InitiateInternal();
	}

	protected override void ExecuteInternal()
	{
		base.ExecuteInternal();

		if(_idleBreaks.Count > 0)
		{
			if(!_isTransitionAnim && _idleBreakTimer > 0)
			{
				// The countdown pauses during transition animations and stops at zero, so one
				// break plays per idle entry.
				_idleBreakTimer -= Time.deltaTime;
				if(_idleBreakTimer <= 0)
				{
					int rand = Random.Range(0, _idleBreaks.Count - 1);
					_animation = _idleBreaks[rand];
					if(_idleBreaks.Count > 1 && _animation == _lastIdleBreak)
					{
						// A repeat steps back one index with wrap-around: with three breaks, a
						// repeated index 0 becomes 2.
						_animation = _idleBreaks[(rand + (_idleBreaks.Count - 1)) % _idleBreaks.Count];
					}
					_lastIdleBreak = _animation;
				}
			}
		}
	}

	protected override float GetDeccelerationSpeed()
	{
		return _deccelerationSpeed;
	}

	public override bool ShouldRestartOnInitialize()
	{
		return false;
	}
}
