/*
 * Holds a set of callbacks whose membership can change while they are being invoked. The invoke
 * extension methods bracket their loop with Lock and Unlock. While the counter is above zero, adds
 * and removes go to pending lists instead of the HashSet being enumerated, and the outermost
 * Unlock applies them. Because _actions is a HashSet, adding the same callback twice keeps one
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActionDelegate<T> where T: class
{
	public HashSet<T> _actions = new HashSet<T>();
	private List<T> _actionsToAdd = new List<T>();
	private List<T> _actionsToRemove = new List<T>();

	/// <summary>
	/// Nesting depth: a callback that invokes the same delegate raises this to 2, and pending
	/// changes wait until it falls back to zero.
	/// </summary>
	private int _invokingCounter = 0;

	public static ActionDelegate<T> operator +(ActionDelegate<T> actionDelegate, T newAction)
	{
		if (actionDelegate._invokingCounter == 0)
		{
			actionDelegate._actions.Add(newAction);
		}
		else
		{
			actionDelegate._actionsToAdd.Add(newAction);
		}
		return actionDelegate;
	}

	public static ActionDelegate<T> operator -(ActionDelegate<T> actionDelegate, T oldAction)
	{
		if (actionDelegate._invokingCounter == 0)
		{
			actionDelegate._actions.Remove(oldAction);
		}
		else
		{
			actionDelegate._actionsToRemove.Add(oldAction);
		}
		return actionDelegate;
	}

	public void AddAction(T newAction)
	{
		if (_invokingCounter == 0)
		{
			_actions.Add(newAction);
		}
		else
		{
			_actionsToAdd.Add(newAction);
		}
	}

	public void RemoveAction(T oldAction)
	{
		if (_invokingCounter == 0)
		{
			_actions.Remove(oldAction);
		}
		else
		{
			_actionsToRemove.Add(oldAction);
		}
	}

	public void Lock()
	{
		_invokingCounter++;
	}

	public void Unlock()
	{
		_invokingCounter--;
		// Removals are applied before adds, so a callback removed and re-added during one
		// invocation ends up present. Using <= and resetting to 0 also absorbs an extra Unlock.
		if (_invokingCounter <= 0)
		{
			for (int i = 0; i < _actionsToRemove.Count; i++)
			{
				_actions.Remove(_actionsToRemove[i]);
			}

			for (int i = 0; i < _actionsToAdd.Count; i++)
			{
				_actions.Add(_actionsToAdd[i]);
			}

			_actionsToRemove.Clear();
			_actionsToAdd.Clear();
			// For a class T this drops any null entry from the set.
			_actions.Remove(default(T));
			_invokingCounter = 0;
		}
	}

	public bool Contains(T action)
	{
		// Pending adds count as members here, but pending removals do not.
		return _actions.Contains(action) || _actionsToAdd.Contains(action);
	}
}
