/*
 * On each enable, shows one set of objects and hides the other when the vulnerable point's local y
 * is below 0, and does the reverse otherwise; a y of exactly 0 counts as above water.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableDragonCoilWhenUnderwater : MonoBehaviour
{
	public Transform _vulnerablePosition;

	public List<GameObject> _enableIfUnderwater;

	public List<GameObject> _disableIfUnderwater;

	private void OnEnable()
	{
		if (_vulnerablePosition.localPosition.y < 0f)
		{
			foreach (GameObject item in _enableIfUnderwater)
			{
				item.SetActive(value: true);
			}
			{
				foreach (GameObject item2 in _disableIfUnderwater)
				{
					item2.SetActive(value: false);
				}
				return;
			}
		}
		foreach (GameObject item3 in _enableIfUnderwater)
		{
			item3.SetActive(value: false);
		}
		foreach (GameObject item4 in _disableIfUnderwater)
		{
			item4.SetActive(value: true);
		}
	}
}
