using UnityEngine;
using Rewired;

// Toggles objects on given object's mouse click

public class ToggleObjectsOnMouseClick : MonoBehaviour
{
	public GameObject[]						_gameObjects;
	public bool								_forceToggleOn;
	public bool								_forceToggleOff;
	public bool								_onlyToggleOnce;

	/// <summary>
	/// OnMouseDown fires only if this object has a collider.
	/// </summary>
	void OnMouseDown()
	{
		// Mouse is not turned on, so do nothing
		if (!ReInput.controllers.Mouse.enabled)
		{
			return;
		}

		foreach (var go in _gameObjects)
		{
			// Force on takes precedence over force off; with neither set, each object's own active
			// state is flipped.
			if (_forceToggleOn)
			{
				// Must be pretoggled off, otherwise might end up on doing nothing
				go.SetActive(false);
				go.SetActive(true);
			}
			else if (_forceToggleOff)
			{
				go.SetActive(false);
			}
			else
			{
				go.SetActive(!go.activeSelf);
			}
		}

		if (_onlyToggleOnce)
		{
			enabled = false;
		}
	}
}
