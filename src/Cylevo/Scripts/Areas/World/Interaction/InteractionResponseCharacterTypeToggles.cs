using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flips set of game objects on or off depending on the type of character.
/// </summary>
public class InteractionResponseCharacterTypeToggles : MonoBehaviour 
{
	public InteractionResponse _interactionResponse;

	// A set of objects to toggle given a character type.
	[System.Serializable]
	public struct ToggleSet
	{
		public CharacterType characterType;
		public List<GameObject> enabledWhileActive;
		public List<GameObject> disabledWhileActive;

		// Toggle the specified object set. True toggles objects to the set to on. False toggles objects in this set to off.
		public void Toggle(bool active)
		{
		    // Sets added by OnValidate have null lists, hence these checks.
		    if(enabledWhileActive != null)
    		    foreach (GameObject o in enabledWhileActive)
				    o.SetActive(active);

		    if(disabledWhileActive != null)
    		    foreach (GameObject o in disabledWhileActive)
				    o.SetActive(!active);
		}
	}

	public List<ToggleSet> _toggles = new List<ToggleSet>();


	// Listen to the start and end events of the attached InteractionHandler.
	void OnEnable()
	{
		_interactionResponse.InteractionStarted += InteractionResponseStartedCallback;
		_interactionResponse.InteractionEnded += InteractionResponseEndedCallback;
	}

	void OnDisable()
	{
		_interactionResponse.InteractionStarted -= InteractionResponseStartedCallback;
		_interactionResponse.InteractionEnded -= InteractionResponseEndedCallback;
	}

	// When the response ends, revert to the neutral display property of the object(s) for the toggled character.
	private void InteractionResponseEndedCallback()
	{
		foreach (ToggleSet t in _toggles)
		{
			// Every set with the matching type is applied, including duplicates.
			if (_interactionResponse.interactingCharacter._characterType == t.characterType)
			{
				// Ending does not restore the earlier state. Enabled lists are switched off and
				// disabled lists on.
				t.Toggle(false);
			}
		}
	}

	// When the responses starts, apply the display property of the object(s) for the toggled character.
	private void InteractionResponseStartedCallback()
	{
		foreach(ToggleSet t in _toggles)
		{
			if (_interactionResponse.interactingCharacter._characterType == t.characterType)
			{
				t.Toggle(true);
			}
		}
	}

	// Fill array in editor with all possible character types.
	void OnValidate()
	{
		// Missing character types are appended. Existing sets are never removed or reordered.
		HashSet<CharacterType> defs = new HashSet<CharacterType>();
		foreach (ToggleSet set in _toggles)
		{
			defs.Add(set.characterType);
		}

		foreach (CharacterType val in System.Enum.GetValues(typeof(CharacterType)))
		{
			if (!defs.Contains(val))
			{
				ToggleSet newSet = new ToggleSet();
				newSet.characterType = val;
				_toggles.Add(newSet);
			}
		}
	}
}
