/*
 * Shows or hides two lists of objects each time this component is enabled, depending on whether
 * the glyphs manager reports the given player as using a keyboard.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckControllerAssignation : MonoBehaviour
{
	public int _playerId;

	public List<GameObject> _toEnable;

	public List<GameObject> _toDisable;

	public bool _testIfUsingController = true;

	private void OnEnable()
	{
		if ((bool)GameUtil.GlyphsManager)
		{
			// With _testIfUsingController true (the default), keyboard players get _toEnable
			// hidden and _toDisable shown, and controller players get the reverse. Setting the
			// flag to false swaps both outcomes. Without a glyphs manager, nothing changes.
			if (GameUtil.GlyphsManager.IsPlayingWithKeyboard(_playerId))
			{
				foreach (GameObject item in _toEnable)
				{
					item.SetActive(!_testIfUsingController);
				}
				foreach (GameObject item2 in _toDisable)
				{
					item2.SetActive(_testIfUsingController);
				}
			}
			else
			{
				foreach (GameObject item3 in _toEnable)
				{
					item3.SetActive(_testIfUsingController);
				}
				foreach (GameObject item4 in _toDisable)
				{
					item4.SetActive(!_testIfUsingController);
				}
			}
		}
	}
}
