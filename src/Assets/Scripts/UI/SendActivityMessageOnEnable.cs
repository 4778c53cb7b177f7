/*
 * Each enable spawns a copy of _messagePrefab and shows it in the activity log.
 */
using UnityEngine;

public class SendActivityMessageOnEnable : MonoBehaviour
{
	public ActivityLogMessage _messagePrefab;

	void OnEnable ()
	{
		GameUtil.ActivityLog.DisplayMessage(GameObject.Instantiate(_messagePrefab));
	}
}
