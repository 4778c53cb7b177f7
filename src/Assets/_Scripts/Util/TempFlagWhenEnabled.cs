/*
 * Holds a temporary game flag for as long as this component is enabled.
 */
using UnityEngine;

public class TempFlagWhenEnabled : MonoBehaviour
{
	public SearchableGameFlag			_flag;

	public void OnEnable()
	{
		GameUtil.AddTempFlag(_flag);
	}

	public void OnDisable()
	{
		GameUtil.RemoveTempFlag(_flag);
	}
}
