using UnityEngine;

/*
	This script will toggle and assign its objects based on a given random manager.
	This is designed to toggle objects to be claimed from a manager
*/

public class ToggleAndAssignOnEnable : ToggleObjectsOnEnable
{
	public ToggleAndAssignManager	_manager;
	public Transform				_changeParentTo;

	private void Awake()
	{
		// Awake runs before the first OnEnable, so the base class toggles only the claimed object.
		// If nothing is claimed, the inspector list stays.
		if (_manager != null)
		{
			GameObject selectedObject = _manager.GetObjectOwnership();
			if (selectedObject != null)
			{
				_gameObjects = new GameObject[1];
				_gameObjects[0] = selectedObject;

				if (_changeParentTo != null)
				{
					selectedObject.transform.parent = _changeParentTo;
				}
			}
		}
	}
}
