/*
 * Runs a PlaySequence object for the length of an interaction. The sequence object is kept
 * inactive from Awake. Start saves _restartOnEnable in _oldRestartOnEnable, forces it on, assigns
 * the interacting character and activates the object. End deactivates it if
 * _endSequenceOnInteractionEnd is set and restores both values. Sequence completion ends the
 * interaction when _endOnSequenceEnd is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaySequenceInteractionResponse : InteractionResponse 
{
	public PlaySequence _sequence;

	public bool _endOnSequenceEnd = true;
	public bool _endSequenceOnInteractionEnd = true;

	protected bool _oldRestartOnEnable;
	
	private void Awake()
    {
        _sequence.gameObject.SetActive(false);
        // Subscribed once in Awake and kept for the component's lifetime, across interactions.
        _sequence.SequenceCompleted += SequenceCompletedCallback;
    }

	private void SequenceCompletedCallback(PlaySequence self)
	{
		if(_endOnSequenceEnd)
		{
			InteractEnd();
		}
	}
	
	protected override void OnInteractionStart()
	{
		_oldRestartOnEnable = _sequence._restartOnEnable;
		_sequence._restartOnEnable = true;
		_sequence.sequenceCharacter = interactingCharacter;
        _sequence.gameObject.SetActive(true);
	}
	
	protected override void OnInteractionEnd()
	{
		if(_endSequenceOnInteractionEnd)
		{
            _sequence.gameObject.SetActive(false);
        }
		_sequence.sequenceCharacter = null;
		_sequence._restartOnEnable = _oldRestartOnEnable;
    }

	/// <summary>
	/// Cancels the nested interaction responses of the current phase's InteractionResponseSequence
	/// objects before the base cancel. With no current phase, only the base cancel runs.
	/// </summary>
	public override void InteractCancel()
    {
       List<InteractionResponseSequence> sequences = new List<InteractionResponseSequence>();
       if (_sequence._currentPhase != null)
       {
           foreach (SequentiableBehaviour so in _sequence._currentPhase._sequenceObjects)
           {
               if (so is InteractionResponseSequence)
               {
                   InteractionResponseSequence irs = so as InteractionResponseSequence;
                   sequences.Add(irs);
               }
           }
       }

       foreach (var s in sequences)
       {
           s._interactionResponse.InteractCancel();
       }
       base.InteractCancel();
    }
}
