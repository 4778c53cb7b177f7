/*
 * Refreshes the daily quest manager, clears the new-errand flag, then shows the quest display
 * focused on the interacting character's controller. The display's PieceHidden event ends the
 * interaction, and ending hides and unfocuses it.
 */
using UnityEngine;
using UnityEngine.Events;
using Rewired;

public class OpenDailyQuestInteractionResponse : InteractionResponse
{
	public DailyQuestDisplay _display;
	
	protected override void OnInteractionStart()
	{
        GameUtil.DailyQuestManager.UpdateRecentlyFinishedQuest();
        GameUtil.DailyQuestManager.ActivateNewQuest();
        GameFlagManager.GetInstance().RemoveFlag(GameFlag.EVENT_ONION_MONKEY_NEW_ERRAND);
		_display.Show();
		_display.Focus(interactingCharacter._controller);
		_display.PieceHidden += Terminate;
	}

	protected override void OnInteractionEnd()
	{
		_display.Hide();
		_display.UnFocus();
	}

	private void Terminate()
    {
		if(running)
		{
			InteractEnd();
		}
    }
}
