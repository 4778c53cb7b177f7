/*
 * Holds the string constant START_MENU.
 */
using UnityEngine;

public class GameLevel 
{
	public const string START_MENU = "StartMenu";

}
