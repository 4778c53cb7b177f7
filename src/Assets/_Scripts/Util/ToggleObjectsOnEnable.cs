using UnityEngine;

// Toggles objects on given object's onEnable

public class ToggleObjectsOnEnable : MonoBehaviour
{
	public GameObject[]						_gameObjects;
	public bool								_forceToggleOn;
	public bool								_forceToggleOff;
	public bool								_onlyToggleOnce;

	void OnEnable()
	{
		foreach (var go in _gameObjects)
		{
			if (go != null)
			{
				// Force on takes precedence over force off; with neither set, each object's own
				// active state is flipped.
				if (_forceToggleOn)
				{
					// Must be pretoggled off, otherwise might end up on doing nothing
					go.SetActive(false);
					// Toggling off then on makes already-active objects run their OnDisable and
					// OnEnable again.
					go.SetActive(true);
				}
				else if(_forceToggleOff)
				{
					go.SetActive(false);
				}
				else
				{
					go.SetActive(!go.activeSelf);
				}
			}
		}

		if(_onlyToggleOnce)
		{
			// The component runs again only if something re-enables it.
			enabled = false;
		}
	}
}
