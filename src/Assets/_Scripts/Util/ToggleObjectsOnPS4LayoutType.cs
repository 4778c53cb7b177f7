using System.Collections.Generic;
using UnityEngine;

/*
	This script will either enable or disable an object based on whether standard layout is on.
	It will turn objects on/off one time, so if these values are changed while the game is playing won't be reflected
*/

public class ToggleObjectsOnPS4LayoutType : MonoBehaviour
{
	public List<GameObject> EnableWhenNormalLayout = new List<GameObject>();
	public List<GameObject> EnableWhenInversedLayout = new List<GameObject>();

	private void OnEnable()
	{
		// Always true here, so normal-layout objects are switched on and inversed-layout objects
		// switched off.
		bool isInNormalLayout = true;
		foreach (var gameObj in EnableWhenNormalLayout)
		{
			// SetActive is called only when the state differs, so objects already in place do not
			// rerun activation callbacks.
			if (gameObj != null &&
				gameObj.activeSelf != isInNormalLayout)
			{
				gameObj.SetActive(isInNormalLayout);
			}
		}

		foreach (var gameObj in EnableWhenInversedLayout)
		{
			if (gameObj != null &&
				gameObj.activeSelf != !isInNormalLayout)
			{
				gameObj.SetActive(!isInNormalLayout);
			}
		}

	}
}
