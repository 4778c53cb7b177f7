/*
 * Disables default-category input for all players, hides the cursor and stops UI navigation. After
 * _timeBeforeLoad seconds it restores input and navigation and destroys its own GameObject, but
 * the cursor stays hidden.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;


public class SplashScreen : MonoBehaviour
{
	public float  _timeBeforeLoad = 4.0f;
	public EventSystem _eventSystem;

	private void Start()
	{
		GameUtil.Input.DisableAllPlayersInput(CategoryType.DEFAULT);
		Cursor.visible = false;
		_eventSystem.sendNavigationEvents = false;
		Invoke("LoadMenu", _timeBeforeLoad);
	}

	private void LoadMenu()
	{
		GameUtil.Input.EnableAllPlayersInput(CategoryType.DEFAULT);
		_eventSystem.sendNavigationEvents = true;
		Destroy(this.gameObject);
	}
}
