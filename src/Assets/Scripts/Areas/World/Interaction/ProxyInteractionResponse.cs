using UnityEngine;

/// <summary>
/// Interaction response that will proxy to another response.
/// 
/// In general, this should be used if you still rely on IoC injection to provide your response (e.g. still using
/// drag and drop mono scripts). Otherwise, you should not need to use this.
/// </summary>
public class ProxyInteractionResponse : InteractionResponse
{
	// Target object.
	public ObjectTarget _target;

	// Use this to handle situations where may respond to transient targets (e.g. patrons).
	public bool _fetchResponseOnEachAccess;

	//Cache of found response.
	private InteractionResponse _interactionReponse;

	//Fetch the proxy response, caching and complaining if not set.
	private InteractionResponse resolvedInteractionResponse 
	{
		get 
		{
			// ReferenceEquals skips Unity's overloaded null check, so a cached response whose
			// object was destroyed still counts as resolved and is not looked up again.
			if (ReferenceEquals(_interactionReponse, null))
			{
				// The search distance is unlimited, so the closest target is used however far away
				// it is.
				InteractionResponse newResponse = _target.GetClosestTarget(transform, float.MaxValue).GetComponent<InteractionResponse>();
				if(newResponse == null)
				{
					// Nothing is cached on this path, so the next access tries to resolve again.
					Debug.LogError("ProxyInteraction can't resolve. This is dangerous.", _interactionReponse);
					return null;
				}
				ResolveInteractionResponse(newResponse);
			}
			else if (_fetchResponseOnEachAccess && !_interactionReponse.running && !_interactionReponse.locked)
			{
				// Re-fetching happens only while the current response is idle and unlocked, so an
				// interaction in progress is never moved to another target.
				InteractionResponse fetchedResponse = _target.GetClosestTarget(transform, float.MaxValue).GetComponent<InteractionResponse>();
				// The same response is not rebound, which avoids removing and re-adding every
				// action for nothing.
				if (fetchedResponse != null && _interactionReponse != fetchedResponse)
					ResolveInteractionResponse(fetchedResponse);
			}
			return _interactionReponse;
		} 
	}
	// CRUD redirect.
	public override bool running
	{
		get { return resolvedInteractionResponse.running; }
	}

	public override Character interactingCharacter
	{
		get { return resolvedInteractionResponse.interactingCharacter; }
	}

	public override Interaction interaction
	{
		get { return resolvedInteractionResponse.interaction; }
	}	

	public override bool locked
	{
		get { return resolvedInteractionResponse.locked; }
	}

	/// <summary>
	/// Resolve types interaction response, moving actions to it.
	/// </summary>
	/// <param name="newResponse">New response.</param>
	private void ResolveInteractionResponse(InteractionResponse newResponse)
	{
		// The actions are copied first because InteractionStarted and InteractionEnded are
		// reassigned below. After the first resolve these are the previous target's own delegates,
		// so every action on them moves to the new target.
		System.Collections.Generic.List<System.Action> startedActions = CopyActions(InteractionStarted._actions);
		System.Collections.Generic.List<System.Action> endedActions = CopyActions(InteractionEnded._actions);
		// Remove old actions from the delegates.
		if (_interactionReponse != null)
		{
			foreach (System.Action a in startedActions)
			{
				_interactionReponse.InteractionStarted.RemoveAction(a);
			}

			foreach (System.Action a in endedActions)
			{
				_interactionReponse.InteractionEnded.RemoveAction(a);
			}
		}
		_interactionReponse = newResponse;

		// Move destination actions into the new actions.
		foreach (System.Action a in startedActions)
		{
			_interactionReponse.InteractionStarted.AddAction(a);
		}

		// The proxy now shares the target's delegate object, so later subscriptions made through
		// the proxy land directly on the target.
		InteractionStarted = _interactionReponse.InteractionStarted;

		foreach (System.Action a in endedActions)
		{
			_interactionReponse.InteractionEnded.AddAction(a);
		}

		InteractionEnded = _interactionReponse.InteractionEnded;

	}

	/// <summary>
	/// This builds an independent list, so actions can be removed from the source delegate while
	/// the copy is being walked.
	/// </summary>
	private static System.Collections.Generic.List<System.Action> CopyActions(System.Collections.IEnumerable actions)
	{
		System.Collections.Generic.List<System.Action> copy = new System.Collections.Generic.List<System.Action>();
		foreach (System.Action a in actions)
		{
			copy.Add(a);
		}
		return copy;
	}

	// CRUD redirect.
	public override void InteractStart(Character interactingCharacter, Interaction interaction)
	{
		resolvedInteractionResponse.InteractStart(interactingCharacter, interaction);
	}

	// CRUD redirect.
	public override void InteractEnd()
	{
		resolvedInteractionResponse.InteractEnd();
	}

	// CRUD redirect.
	public override void InteractCancel()
	{
		resolvedInteractionResponse.InteractCancel();
	}

	// CRUD redirect.
	public override void Lock()
	{
		resolvedInteractionResponse.Lock();
	}

	// CRUD redirect.
	public override void Unlock()
	{
		resolvedInteractionResponse.Unlock();
	}

	// CRUD redirect.
	public override bool CanBeCanceledByInteraction()
	{
		return resolvedInteractionResponse.CanBeCanceledByInteraction();
	}

	// CRUD redirect.
	public override void ClearCancelRequests()
	{
		resolvedInteractionResponse.ClearCancelRequests();
	}

	// Noop.
	protected override void OnInteractionStart() {}
	protected override void OnInteractionEnd() {}
}
