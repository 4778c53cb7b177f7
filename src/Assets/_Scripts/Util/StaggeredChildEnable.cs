/*
 * Activates children in batches of _enablePerFrame per Update, restarting at the first child on
 * each enable; disabling deactivates all of them.
 */
using UnityEngine;

public class StaggeredChildEnable : MonoBehaviour
{
	public int				_enablePerFrame = 5;
	private int				_enableIndex;

	private void OnEnable()
	{
		_enableIndex = 0;
	}

	private void Update()
	{
		int maxEnableIndex = Mathf.Min(_enableIndex + _enablePerFrame, transform.childCount);

		for (int i = _enableIndex; i < maxEnableIndex; i++)
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}

		_enableIndex = maxEnableIndex;
	}

	private void OnDisable()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
}
