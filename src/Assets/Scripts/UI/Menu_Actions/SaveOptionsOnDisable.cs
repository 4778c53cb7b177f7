using UnityEngine;

public class SaveOptionsOnDisable : MonoBehaviour
{
	/// <summary>
	/// Called whenever this object or a parent is disabled, and also when it is destroyed, so the
	/// options file is written each time.
	/// </summary>
	void OnDisable ()
	{
		SaveManager.GetInstance().SaveOptionsFile();
	}
}
