/*
 * On each enable, shows _enabledGameObjects and hides _disabledGameObjects if the platform has an
 * active user, otherwise the reverse; null entries are skipped.
 */
using UnityEngine;

public class ToggleObjectsOnEnableIfSignedIn : MonoBehaviour
{
	public GameObject[] _enabledGameObjects;
	public GameObject[] _disabledGameObjects;

	void OnEnable()
	{
		bool isSignedIn = PlatformManager.Instance.HasActiveUser();
		foreach (var go in _enabledGameObjects)
		{
			if (go != null)
			{
				go.SetActive(isSignedIn);
			}
		}

		foreach (var go in _disabledGameObjects)
		{
			if (go != null)
			{
				go.SetActive(!isSignedIn);
			}
		}
	}
}
