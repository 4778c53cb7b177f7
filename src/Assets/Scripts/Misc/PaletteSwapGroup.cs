/*
 * When the group string changes, runs OnValidate again on every UsePaletteSwap and PaletteSwap
 * below this object, inactive ones included, because palette names are built from the group
 * prefix.
 */
using UnityEngine;

public class PaletteSwapGroup : MonoBehaviour
{
	[DelayedAttribute]
	public string _group;
	[HideInInspector]
	public string _lastSearchedGroup;

	private void OnValidate()
	{
		if (_group != _lastSearchedGroup)
		{
			UsePaletteSwap[] children1 = GetComponentsInChildren<UsePaletteSwap>(true);
			for (int i = 0; i < children1.Length; i++)
			{
				children1[i].OnValidate();
			}

			PaletteSwap[] children2 = GetComponentsInChildren<PaletteSwap>(true);
			for (int i = 0; i < children2.Length; i++)
			{
				children2[i].OnValidate();
			}
		}
	}
}
