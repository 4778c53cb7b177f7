/*
 * Asks a yes/no question. The UI is shown and focused on the character's controller at start and
 * hidden at end. Yes runs the OnAnswerAccept hook, activates _enabledWhenAccept, and ends unless
 * _stayInInteractionAfterAnswer is set. No runs OnAnswerRefuse, activates _enabledWhenRefuse, and
 * always ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChoiceInteractionResponse : InteractionResponse
{
	public CylevoYesNoMenuSelectorPiece _YesNoUI;
	public bool _stayInInteractionAfterAnswer;

    [UnityEngine.Serialization.FormerlySerializedAs("_startSleepSequence")]
	public List<GameObject> _enabledWhenAccept;
	public List<GameObject> _enabledWhenRefuse;

	private void Awake()
	{
		// Subscribed once for the object's life rather than per interaction.
		_YesNoUI.ResponseReceived += ResponseReceivedCallback;
	}

    protected override void OnInteractionEnd()
	{
		_YesNoUI.UnFocus();
		_YesNoUI.Hide();
	}

	protected override void OnInteractionStart()
	{
		_YesNoUI.Focus(interactingCharacter._controller);
		_YesNoUI.Show();
	}

	public virtual void OnAnswerAccept()
	{ }

	public virtual void OnAnswerRefuse()
	{ }

	public void ResponseReceivedCallback(bool answerIsYes)
	{
		if (answerIsYes)
		{
			OnAnswerAccept();
			// The UI is hidden here only when objects are enabled; with an empty list and
			// _stayInInteractionAfterAnswer set, it stays visible.
			if (_enabledWhenAccept.Count > 0)
			{
				foreach (var enableObj in _enabledWhenAccept)
				{
					enableObj.SetActive(true);
				}

                _YesNoUI.UnFocus();
                _YesNoUI.Hide();
            }
			if (_stayInInteractionAfterAnswer == false)
			{
				InteractEnd();
			}
		}
		else
		{
			OnAnswerRefuse();
			if (_enabledWhenRefuse.Count > 0)
			{
				foreach (var enableObj in _enabledWhenRefuse)
				{
					enableObj.SetActive(true);
				}

                _YesNoUI.UnFocus();
                _YesNoUI.Hide();
            }

            InteractEnd();
		}
	}
}
