using UnityEngine;

// Toggles objects on given object's onEnable

public class ToggleObjectsOnEnableDelayed : MonoBehaviour
{
	public GameObject[] _gameObjects;
	public float _delay;
	public float _additionalRandomDelay;
	public bool _forceToggleOn;
	public bool _forceToggleOff;
	public bool _onlyToggleOnce;

	void OnEnable()
	{
		// The delay is _delay plus a random share of _additionalRandomDelay, e.g. 1 + 0.5 × 2 = 2
		// s. Every enable schedules another call.
		Invoke("ToggleDelayed", _delay + (Random.value * _additionalRandomDelay));
	}

	void ToggleDelayed()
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
		}

		if (_onlyToggleOnce)
		{
			enabled = false;
		}
	}
}
