using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

[Serializable]
public class UnityEventWithCharacter : UnityEvent<Character>
{
	
}

/// <summary>
/// Used to invoke a UnityEvent either when the interactionResponse starts or ends, passing along a reference to the interactingCharacter.
/// </summary>
public class InteractionResponseEvents : MonoBehaviour
{
	/// <summary>
	/// Class for defining a game event and information associated with it. Used to throw events on start and end of interaction.
	/// </summary>
	[Serializable] public class GameEventStringPair
	{
		public GameEventType _gameEvent;
		public string _info;
	}

	[SerializeField] private InteractionResponse _interactionResponse;
	[SerializeField] private List<GameObject> _enableWhileRunning;
	[SerializeField] private List<GameObject> _disableWhileRunning;
	[SerializeField] private UnityEventWithCharacter InteractionStarted;
	[SerializeField] private UnityEventWithCharacter InteractionEnded;
	[SerializeField] private List<GameEventStringPair> _gameEventsOnInteractionStarted;
	[SerializeField] private List<GameEventStringPair> _gameEventsOnInteractionEnded;

	// Subscrube to response events.
	private void OnEnable()
	{
		// The response is optional. Without it, only the initial object state below applies.
		if (_interactionResponse != null)
		{
			_interactionResponse.InteractionStarted += InteractionStartedCallback;
			_interactionResponse.InteractionEnded += InteractionEndedCallback;
		}

		foreach (GameObject go in _enableWhileRunning)
		{
			// Objects are synced to the current running state, because start or end may have fired
			// while this was disabled.
			go.SetActive(_interactionResponse != null && _interactionResponse.running);
		}

		foreach (GameObject go in _disableWhileRunning)
		{
			go.SetActive(_interactionResponse == null || !_interactionResponse.running);
		}
	}

	// Unsubscrube to response events.
	private void OnDisable()
	{
		if(_interactionResponse != null)
		{
			_interactionResponse.InteractionStarted -= InteractionStartedCallback;
			_interactionResponse.InteractionEnded -= InteractionEndedCallback;
		}
	}

	// Invoke the InteractionStarted UnityEvent with the interactingCharacter of the response attached as a parameter.
	private void InteractionStartedCallback()
	{
		if(InteractionStarted != null)
			InteractionStarted.Invoke(_interactionResponse != null ? _interactionResponse.interactingCharacter : null);

		// The UnityEvent fires before objects are toggled and game events are sent.
		foreach (GameObject go in _enableWhileRunning)
		{
			go.SetActive(true);
		}

		foreach (GameObject go in _disableWhileRunning)
		{
			go.SetActive(false);
		}

		// Iterate over game events in set, firing off events on Start.
		foreach (GameEventStringPair pair in _gameEventsOnInteractionStarted)
		{
			// Only an exactly empty string sends null params. A null _info still builds
			// GenericGameEventParams.
			GameUtil.EventManager.FireEvent(pair._gameEvent, pair._info == string.Empty ? null : new GenericGameEventParams(pair._info));
		}
	}

	// Invoke the InteractionEnded UnityEvent with the interactingCharacter of the response attached as a parameter.
	private void InteractionEndedCallback()
	{
		if (InteractionEnded != null)
			InteractionEnded.Invoke(_interactionResponse != null ? _interactionResponse.interactingCharacter : null);

		foreach (GameObject go in _enableWhileRunning)
		{
			go.SetActive(false);
		}

		foreach (GameObject go in _disableWhileRunning)
		{
			go.SetActive(true);
		}

		// Iterate over game events in set, firing off events on End.
		foreach (GameEventStringPair pair in _gameEventsOnInteractionEnded)
		{
			GameUtil.EventManager.FireEvent(pair._gameEvent, pair._info == string.Empty ? null : new GenericGameEventParams(pair._info));
		}
	}
}
