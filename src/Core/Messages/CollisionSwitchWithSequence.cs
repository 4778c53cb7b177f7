using UnityEngine;

public class CollisionSwitchWithSequence : CollisionSwitch 
{
	public SequentiableBehaviour[] _changeStateAtSequenceEnds;

	//Turns on and off the switch, actually notifying the switch is on/off
	private bool _effectiveSwitchState;

	protected override void Start ()
	{
		base.Start ();
		foreach (var item in _changeStateAtSequenceEnds)
		{
			// Subscribed in Start and removed in OnDestroy; every element must be non-null.
			item.SequenceCompleted += HandleSequentiableBehaviourCompleted;
		}
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		foreach (var item in _changeStateAtSequenceEnds)
		{
			item.SequenceCompleted -= HandleSequentiableBehaviourCompleted;
		}
	}

	//Has sequence finished playing? Prevent switch frim being triggered during sequence
	bool _canBeActivated = true;
	/// <summary>
	/// While a child PlaySequence is running, contacts are ignored.
	/// </summary>
	protected override void TryToggleSwitch (Collider2D collider)
	{
		if (_canBeActivated)
		{
			base.TryToggleSwitch (collider);
		}
	}

	/// <summary>
	/// Objects switch at once, but _isActive and the notification wait until a listed sequence
	/// completes.
	/// </summary>
	public override void ToggleSwitch (bool isOn)
	{
		if (isOn == true)
			TurnOn();
		else
			TurnOff();
		
		_effectiveSwitchState = isOn;
		
		//If no sequentiable behaviours, change the state
		if (_changeStateAtSequenceEnds.Length == 0)
		{
			// With no sequences listed, the state is applied immediately.
			ChangeSwitchState();
		}


		//Special case: PlaySequence
		var playSequence = GetComponentInChildren<PlaySequence>();
		if (playSequence != null)
		{
			_canBeActivated = false;
			// Subscribed again on every toggle. The handler unsubscribes itself on completion.
			playSequence.SequenceCompleted += HandleSequenceComplete;
		}
	}

	void HandleSequenceComplete (PlaySequence playSequence)
	{
		playSequence.SequenceCompleted -= HandleSequenceComplete;
		_canBeActivated = true;
	}

	private void HandleSequentiableBehaviourCompleted(SequentiableBehaviour sequentiableBehaviour)
	{
		ChangeSwitchState();
	}

	private void ChangeSwitchState()
	{
		// Notifies only on a real change, so later sequence completions do not raise it again.
		if (_isActive != _effectiveSwitchState)
		{
			_isActive = _effectiveSwitchState;
			NotifySwitchChanged();
		}
	}
}
