/*
 * Turns off a fixed set of 2D colliders while the boat moves and turns them back on when it stops.
 * The list is rebuilt on editor validation from every Collider2D that is enabled under each
 * target, inactive children included. It is serialized, so the list built in the editor is the one
 * used at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableAllTargetCollidersWhenMoving : MonoBehaviour
{
	public GameObject[] _targets;

	[SerializeField]
	private List<Collider2D> _colliders = new List<Collider2D>();

	private void UpdateColliders()
	{
		_colliders.Clear();
		GameObject[] targets = _targets;
		foreach (GameObject gameObject in targets)
		{
			Collider2D[] componentsInChildren = gameObject.GetComponentsInChildren<Collider2D>(includeInactive: true);
			foreach (Collider2D collider2D in componentsInChildren)
			{
				if (collider2D.enabled)
				{
					_colliders.Add(collider2D);
				}
			}
		}
	}

	private void OnValidate()
	{
		UpdateColliders();
	}

	public void Start()
	{
		GameUtil.EventManager.SubscribeToEvent(GameEventType.BOAT_STARTED, OnBoatStarted);
		GameUtil.EventManager.SubscribeToEvent(GameEventType.BOAT_STOPPED, OnBoatStopped);
	}

	public void OnDestroy()
	{
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BOAT_STARTED, OnBoatStarted);
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BOAT_STOPPED, OnBoatStopped);
	}

	private void OnBoatStarted(GameEventType eventType, IGameEventParams param)
	{
		for (int i = 0; i < _colliders.Count; i++)
		{
			_colliders[i].enabled = false;
		}
	}

	/// <summary>
	/// Re-enables every recorded collider, including any that something else switched off while the
	/// boat moved.
	/// </summary>
	private void OnBoatStopped(GameEventType eventType, IGameEventParams param)
	{
		for (int i = 0; i < _colliders.Count; i++)
		{
			_colliders[i].enabled = true;
		}
	}
}
