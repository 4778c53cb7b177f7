/*
 * A single live instance is kept in Awake, and later duplicates destroy themselves. Each time a
 * save game finishes loading, the save game is linked back to this manager and every listener
 * receives RESET_FLAGS. Flag queries and changes combine the session-only set with the saved list,
 * and every actual change is broadcast through NotifyListeners.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's flags: saved flags live in the current save game's list, temporary ones (AddFlag(flag, true)) only
// for the session. Flags named TEMP_ are dropped when a new game starts. Listeners hear each change;
// temporary listeners only hear the changes of temporary flags.
public class GameFlagManager : MonoBehaviour
{
	private static GameFlagManager _instance;

	private List<GameFlag> _flags = new List<GameFlag>();
	private readonly HashSet<GameFlag> _tempFlags = new HashSet<GameFlag>();
	private readonly List<IFlagListener> _listeners = new List<IFlagListener>();

	public static GameFlagManager GetInstance()
	{
		return _instance;
	}

	void Awake()
	{
		// A second manager destroys its own GameObject and never subscribes, so only the instance
		// stored here handles save loads.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		SaveManager.GetInstance().SaveGameLoadingComplete += OnSaveGameLoaded;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			SaveManager.GetInstance().SaveGameLoadingComplete -= OnSaveGameLoaded;
		}
	}

	private void OnSaveGameLoaded(int index)
	{
		SaveGame saveGame = SaveManager.GetInstance().CurrentSaveGame;
		saveGame.SetupGameFlagManagerLink(this);
		if (saveGame.IsEmpty())
		{
			// Only an empty save game drops TEMP_-named flags, and it drops them from both the
			// saved list and the temporary set.
			_flags.RemoveAll(IsTempNamed);
			_tempFlags.RemoveWhere(IsTempNamed);
		}
		// RESET_FLAGS reaches temporary listeners too, because NotifyListeners always lets it
		// through.
		NotifyListeners(GameFlag.RESET_FLAGS, true, false);
	}

	/// <summary>
	/// The list is taken by ref, so a null list is replaced here and the caller receives it back.
	/// The manager and the caller then hold the same list object, so flags added later land in that
	/// list.
	/// </summary>
	public void CompleteSaveGameLink(ref List<GameFlag> flags)
	{
		if (flags == null)
		{
			flags = new List<GameFlag>();
		}
		_flags = flags;
	}

	public void RefreshGameFlagManagerLink(SaveGame saveGame)
	{
		saveGame.RefreshGameFlagManagerLink(_flags);
	}

	public bool HasFlag(GameFlag flag)
	{
		return _tempFlags.Contains(flag) || _flags.Contains(flag);
	}

	public void AddFlag(GameFlag flag, bool isTemp = false)
	{
		// NONE is ignored, and a flag already present in either collection is not added again and
		// raises no notification.
		if (flag == GameFlag.NONE || HasFlag(flag))
		{
			return;
		}
		if (isTemp)
		{
			_tempFlags.Add(flag);
		}
		else
		{
			_flags.Add(flag);
		}
		NotifyListeners(flag, true, isTemp);
	}

	public void RemoveFlag(GameFlag flag)
	{
		// Both collections are cleared of the flag; List.Remove takes out only its first
		// occurrence in the saved list.
		bool wasTemp = _tempFlags.Remove(flag);
		bool wasSaved = _flags.Remove(flag);
		if (wasTemp || wasSaved)
		{
			NotifyListeners(flag, false, wasTemp);
		}
	}

	public void AddFlagListener(IFlagListener listener)
	{
		if (!_listeners.Contains(listener))
		{
			_listeners.Add(listener);
		}
	}

	public void RemoveFlagListener(IFlagListener listener)
	{
		_listeners.Remove(listener);
	}

	private void NotifyListeners(GameFlag flag, bool hasFlag, bool isTemp)
	{
		// The loop runs over a snapshot so callbacks may add or remove listeners. The Contains
		// check skips any listener that an earlier callback removed.
		foreach (IFlagListener listener in _listeners.ToArray())
		{
			if (_listeners.Contains(listener) && (isTemp || flag == GameFlag.RESET_FLAGS || !listener.IsTemporary()))
			{
				listener.FlagChanged(flag, hasFlag);
			}
		}
	}

	private static bool IsTempNamed(GameFlag flag)
	{
		// The check uses the enum member's name, so renaming a member changes whether it counts as
		// temporary.
		return flag.ToString().StartsWith("TEMP_");
	}
}
