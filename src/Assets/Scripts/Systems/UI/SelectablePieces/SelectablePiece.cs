/*
 * A UI piece with a selection state. Each state's StateTransition toggles GameObjects and fires
 * UnityEvents when the state is entered or left. The disabled and used flags have their own
 * override transitions applied on top. The public properties are read-only in effect: their
 * private setters do nothing, so changes go through SetState, EnableSelectable, DisableSelectable
 * and MarkAsUsed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SelectablePiece : UIPiece
{
	private SelectionState _state;
	private bool _disabled;
	private bool _used;
	public SelectionState state
	{
		get
		{
			return _state;
		}
		private set
		{
		}
	}
	public bool disabled
	{
		get
		{
			return _disabled;
		}
		private set
		{
		}
	}
	public bool used
	{
		get
		{
			return _used;
		}
		private set
		{
		}
	}

	public ActionDelegate<Action<SelectionState, SelectionState>> StateChanged = new ActionDelegate<Action<SelectionState, SelectionState>>();
	public ActionDelegate<Action<SelectionState, SelectionState>> StateInit = new ActionDelegate<Action<SelectionState, SelectionState>>();

	[Serializable]
	public struct StateTransition
	{
		public List<GameObject> enabledInState;
		public List<GameObject> enabledNotInState;
		public UnityEvent OnStateActivation;
		public UnityEvent OnStateDeactivation;

		public void ActivateState()
		{
			// Null lists and events are skipped, so a partly configured transition still applies
			// the rest.
			if (enabledInState != null)
			{
				foreach (GameObject item in enabledInState)
				{
					item.SetActive(value: true);
				}
			}
			if (enabledNotInState != null)
			{
				foreach (GameObject item2 in enabledNotInState)
				{
					item2.SetActive(value: false);
				}
			}
			if (OnStateActivation != null)
			{
				OnStateActivation.Invoke();
			}
		}

		public void DeactivateState()
		{
			if (enabledInState != null)
			{
				foreach (GameObject item in enabledInState)
				{
					item.SetActive(value: false);
				}
			}
			if (enabledNotInState != null)
			{
				foreach (GameObject item2 in enabledNotInState)
				{
					item2.SetActive(value: true);
				}
			}
			if (OnStateDeactivation != null)
			{
				OnStateDeactivation.Invoke();
			}
		}
	}

	public enum SelectionState
	{
		Normal,
		/// <summary>
		/// Idle is an alias with the same value as Normal.
		/// </summary>
		Idle = Normal,
		Hovered,
		Pressed,
		Used
	}

	[Serializable]
	public struct StateSetting
	{
		public SelectionState state;
		public StateTransition transition;
	}

	public List<StateSetting> _stateSettings = new List<StateSetting>();

	public StateTransition _disabledOverides;

	public StateTransition _usedOverides;

	public void EnableSelectable()
	{
		// The override is undone only on a change from disabled to enabled, so repeated calls do
		// not toggle the objects again.
		if (_disabled)
		{
			_disabledOverides.DeactivateState();
		}
		_disabled = false;
	}

	public void DisableSelectable()
	{
		if (!_disabled)
		{
			_disabledOverides.ActivateState();
		}
		_disabled = true;
	}

	public void MarkAsUsed()
	{
		// The override applies on the first mark only. No method shown clears the used flag.
		if (!_used)
		{
			_usedOverides.ActivateState();
		}
		_used = true;
	}

	public void SetState(SelectionState newState, bool isInit = false)
	{
		SelectionState selectionState = _state;
		// A repeated state skips the transitions but still raises the event. For example,
		// SetState(Hovered) while already Hovered raises StateChanged(Hovered, Hovered).
		if (newState != _state)
		{
			// Every setting whose state matches is run, so several entries for one state all
			// apply.
			foreach (StateSetting stateSetting in _stateSettings)
			{
				if (stateSetting.state == _state)
				{
					stateSetting.transition.DeactivateState();
				}
				if (stateSetting.state == newState)
				{
					stateSetting.transition.ActivateState();
				}
			}
			_state = newState;
		}
		if (isInit)
		{
			OnStateInit(selectionState, newState);
			StateInit?.Invoke(selectionState, newState);
		}
		else
		{
			OnStateChange(selectionState, newState);
			StateChanged?.Invoke(selectionState, newState);
		}
		// The disabled override is applied last, so it wins over state transitions that touch the
		// same objects.
		if (disabled)
		{
			_disabledOverides.ActivateState();
		}
		else
		{
			_disabledOverides.DeactivateState();
		}
	}

	protected virtual void OnStateChange(SelectionState oldState, SelectionState newState)
	{
	}

	protected virtual void OnStateInit(SelectionState oldState, SelectionState newState)
	{
	}
}
