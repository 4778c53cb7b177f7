/*
 * Makes a target object and the shared static camera bounds follow whichever UI element the event
 * system has selected, and puts the bounds back on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using Rewired;
using UnityEngine.SceneManagement;

public class MoveToSelectedElement : MonoBehaviour
{

	public GameObject _objectToMove;
	/// <summary>
	/// Stored as a local position, although Update moves the bounds by world position, so OnDisable
	/// returns them to their placement from enable time.
	/// </summary>
	private Vector3 _initialPosition;

	private void Update()
	{
		if (_objectToMove != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
		{
			_objectToMove.transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
			GameUtil.PlayerStaticCameraBounds.transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
		}
	}

	private void OnEnable()
	{
		_initialPosition = GameUtil.PlayerStaticCameraBounds.transform.localPosition;
	}

	private void OnDisable()
	{
		GameUtil.PlayerStaticCameraBounds.transform.localPosition = _initialPosition;
	}

}
