using System;
using UnityEngine;
using System.Collections.Generic;

// Toggles objects on given object's onEnable
// Intelligently chooses which set of objects to toggle based on an ObjectTarget

public class SmartToggleOnEnable : MonoBehaviour
{
	/// <summary>
	/// Unity stores enums by their integer value, so renumbering these changes what saved
	/// components select.
	/// </summary>
	public enum ChooseTargetType
	{
		BY_MAX_DISTANCE = 0,	// Targets the furthest point
		BY_MIN_DISTANCE = 1,	// Targets the closest point
	}

	[Serializable]
	public class ToggleDefine
	{
		public ObjectTarget							_target;
		public List<GameObject>						_objectsToToggle = new List<GameObject>();
	}

	[Serializable]
	public class TargetDefine
	{
		public ChooseTargetType						_targetType;
		public List<ToggleDefine>					_multiplePossibleTargets = new List<ToggleDefine>();
	}

	public TargetDefine						_smartTarget;

	void OnEnable()
	{
		if (_smartTarget != null && _smartTarget._multiplePossibleTargets != null)
		{
			switch (_smartTarget._targetType)
			{
				case ChooseTargetType.BY_MAX_DISTANCE:
				{
					EnableFurthestTarget();
					break;
				}
				case ChooseTargetType.BY_MIN_DISTANCE:
				{
					EnableClosestTarget();
					break;
				}
			}
		}
	}

	private void EnableFurthestTarget()
	{
		// Starting at 0 means a target at zero distance never wins; if every target is there,
		// nothing is enabled.
		float maxDistance = 0;
		ToggleDefine chosenTarget = null;
		for (int i = 0; i < _smartTarget._multiplePossibleTargets.Count; i++)
		{
			ToggleDefine TargetList = _smartTarget._multiplePossibleTargets[i];
			GameObject target = TargetList._target.GetClosestTarget(gameObject.transform, float.MaxValue).gameObject;

			// Ignore the distance on the z axis when trying to keep the maxDistance.
			// This can happen if the camera is zoomed in or zoomed out. 
			float distance = ((Vector2)target.transform.position - (Vector2)gameObject.transform.position).sqrMagnitude;

			// The comparison is strict, so on equal distances the earlier entry in the list is
			// kept.
			if (maxDistance < distance)
			{
				maxDistance = distance;
				chosenTarget = TargetList;
			}
		}

		if (chosenTarget == null)
		{
			return;
		}

		// Only the chosen set is switched on; the other sets are never switched off here.
		for (int i = 0; i < chosenTarget._objectsToToggle.Count; i++)
		{
			chosenTarget._objectsToToggle[i].SetActive(true);
		}
	}

	private void EnableClosestTarget()
	{
		// Starting at infinity makes the first finite distance win, so a non-empty list always
		// picks a set.
		float minDistance = Mathf.Infinity;
		ToggleDefine chosenTarget = null;
		for (int i = 0; i < _smartTarget._multiplePossibleTargets.Count; i++)
		{
			ToggleDefine TargetList = _smartTarget._multiplePossibleTargets[i];
			GameObject target = TargetList._target.GetClosestTarget(gameObject.transform, float.MaxValue).gameObject;

			// Ignore the distance on the z axis when trying to keep the minDistance.
			// This can happen if the camera is zoomed in or zoomed out. 
			float distance = ((Vector2)target.transform.position - (Vector2)gameObject.transform.position).sqrMagnitude;

			// The comparison is strict, so on equal distances the earlier entry in the list is
			// kept.
			if (minDistance > distance)
			{
				minDistance = distance;
				chosenTarget = TargetList;
			}
		}

		if (chosenTarget == null)
		{
			return;
		}

		for (int i = 0; i < chosenTarget._objectsToToggle.Count; i++)
		{
			chosenTarget._objectsToToggle[i].SetActive(true);
		}
	}
}
