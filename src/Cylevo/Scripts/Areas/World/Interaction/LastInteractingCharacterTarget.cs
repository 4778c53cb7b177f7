using UnityEngine;
using Sirenix.Serialization;

/// <summary>
/// Allows you to bind a target UnityEvent with a InteractionResponse and pass along the character that fires off the event.
/// </summary>
public class LastInteractingCharacterTarget : ObjectTarget
{
	public InteractionResponse _interactionResponse;

	private Character _currentTarget;
	private Character _enqueuedTarget;

	public bool locked
	{
		get;
		private set;
	}

	private void OnEnable()
	{
		_interactionResponse.InteractionStarted += InteractionStartedCallback;
	}

	//Subscribe this method to the response.
	private void InteractionStartedCallback()
	{
		// While locked, only the latest starter is queued and becomes current on Unlock.
		if(locked)
			_enqueuedTarget = _interactionResponse.interactingCharacter;
		else
			_currentTarget = _interactionResponse.interactingCharacter;
	}

	public override GameObject GetTarget()
	{
		// If no start was recorded, the response's current character is used.
		if (_currentTarget == null)
			_currentTarget = _interactionResponse.interactingCharacter;
		return _currentTarget.gameObject;
	}

	public override GameObject GetClosestTarget(Transform requestSource, float maxDistance = float.MaxValue)
	{
		// The request source and distance are ignored.
		return GetTarget();
	}

	public void Lock()
	{
		locked = true;
	}

	public void Unlock()
	{
		// Unlocking with nothing queued keeps the current target.
		if (locked && _enqueuedTarget != null)
		{
			_currentTarget = _enqueuedTarget;
			_enqueuedTarget = null;
		}

		locked = false;
	}
}
