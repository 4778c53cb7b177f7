/*
 * Adds a show-cursor request to GameUtil.Input while enabled, keyed on this component, and removes
 * it on disable.
 */
using UnityEngine;

public class ShowCursorOnEnable : MonoBehaviour
{
	void OnEnable()
	{
		GameUtil.Input.AddShowCursor(this);
	}

	void OnDisable()
	{
		GameUtil.Input.RemoveShowCursor(this);
	}
}
