/*
 * Hands out its objects first-to-last, removing each as it is given so none goes out twice;
 * returns null once empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleAndAssignManager : MonoBehaviour
{
	public List<GameObject>			_potentialObjects = new List<GameObject>();

	public GameObject GetObjectOwnership()
	{
		if (_potentialObjects.Count > 0)
		{
			GameObject newObject = _potentialObjects[0];
			_potentialObjects.RemoveAt(0);
			return newObject;
		}

		return null;
	}
}
