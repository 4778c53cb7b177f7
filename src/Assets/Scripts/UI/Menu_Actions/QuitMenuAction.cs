/*
 * Menu action that logs a message, then asks the application to quit.
 */
using UnityEngine;

public class QuitMenuAction : BaseMenuAction
{
	public override void Activate()
	{
		Debug.Log("Attempted to quit game");
		Application.Quit();
	}
}
