/*
 * Runs one pause overlay. LateUpdate reads both characters' pause input and calls PauseGame.
 * PauseGame shows the screen, saves played time, shows the cursor, may lock input, freezes time
 * and audio, and raises GamePauseDelegate. ResumeGame undoes these steps and raises
 * GameUnPausedDelegate. A static list of blockers for each controller lets other objects stop
 * pausing. The start menu level keeps the screen shown as its own menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PauseScreen : MonoBehaviour
{

	public GameObject _screen;
	public GameObject _pauseMenu;
	public GameObject _mainMenu;
	public GameObject _firstScreen;
	public GameObject _credits;
	[HideInInspector]
	public GameObject _lastSelectedGameObject;

	public AudioManager _audioManager;

	public ConfigurableInput _pauseInput, _backInput;

	private bool _isPaused, _hasLockedInput;
	private bool _isShowingPauseMenu;

	private static PauseScreen _instance;

	public delegate void GamePausedHandler();
	public delegate void VideoRequestHandler(string videoName);

    private Character _catCharacter;
    private Character _playerCharacter;

    /// <summary>
    /// CheckPauseInput ignores a controller's pause press while its list has entries; adding the
    /// same blocker twice needs two unblocks, since List.Remove takes out one entry.
    /// </summary>
    private static Dictionary<BaseController, List<UnityEngine.Object>> Blockers = new Dictionary<BaseController, List<UnityEngine.Object>>();

    public static void BlockForController(BaseController controller, UnityEngine.Object blocker)
    {
        if (!Blockers.ContainsKey(controller) || Blockers[controller] == null)
        {
            Blockers[controller] = new List<UnityEngine.Object>();
        }

        Blockers[controller].Add(blocker);
    }

    public static void UnblockForController(BaseController controller, UnityEngine.Object blocker)
    {
        if (!Blockers.ContainsKey(controller) || Blockers[controller] == null)
        {
            return;
        }

        Blockers[controller].Remove(blocker);
    }

    public bool IsGamePaused
	{
		get { return _isPaused; }
	}

	public event GamePausedHandler GamePauseDelegate, GameUnPausedDelegate;
	public event VideoRequestHandler VideoRequest;

	public static PauseScreen GetInstance()
	{
		return _instance;
	}

	private void Awake()
	{
		// A duplicate instance destroys its own object and returns before subscribing, so only the
		// first instance handles pausing.
		if (_instance != this && _instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}

		if (_instance == null)
		{
			_instance = this;
		}

		if (_audioManager == null)
		{
			_audioManager = GetComponentInChildren<AudioManager>();
		}

		LevelTransitioner.GetInstance().CurrentLevelChanged += PauseScreen_CurrentLevelChanged;

		_catCharacter = GameUtil.CatObject.GetComponent<Character>();
		_playerCharacter = GameUtil.PlayerObject.GetComponent<Character>();
	}

	private void PauseScreen_CurrentLevelChanged()
	{
		// On the start menu the screen stays visible and holds a cursor request; on any other
		// level it is hidden and the request is released.
		bool shouldBeActive = LevelTransitioner.GetInstance().CurrentLevel != null && LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu");
		_screen.SetActive(shouldBeActive);
		if (shouldBeActive)
		{
			GameUtil.Input.AddShowCursor(this);
		}
		else
		{
			GameUtil.Input.RemoveShowCursor(this);
		}
	}

	private void LateUpdate()
	{
		if (LevelTransitioner.GetInstance().isLoading || !LevelTransitioner.GetInstance().isFirstLevelLoaded)
		{
			return;
		}

		if (!_isPaused && CheckPauseInput() && !(LevelTransitioner.GetInstance().CurrentLevel != null && LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu")))
		{
			PauseGame();
			_audioManager.PlaySound("Action");
		}
		else if (_isPaused && _isShowingPauseMenu && !(LevelTransitioner.GetInstance().CurrentLevel != null && LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu")))
		{
			// The check above reads _isShowingPauseMenu from the previous frame, so pause or back
			// resumes only after the pause menu itself has been visible, and not while a submenu
			// hides it.
			if (_pauseInput.GetInputPositive(_playerCharacter._controller) || _backInput.GetInputPositive(_playerCharacter._controller)
				|| _pauseInput.GetInputPositive(_catCharacter._controller) || _backInput.GetInputPositive(_catCharacter._controller))
			{
				ResumeGame();
				_audioManager.PlaySound("Cancel");
			}
		}
		_isShowingPauseMenu = _pauseMenu.gameObject.activeInHierarchy;
	}

    private bool CheckPauseInput()
    {
        // The player is checked first: if the player's pause is pressed while blocked, this
        // returns false without checking the cat's controller.
        if (_pauseInput.GetInputPositive(_playerCharacter._controller))
        {
            if (Blockers.ContainsKey(_playerCharacter._controller) && Blockers[_playerCharacter._controller].Count > 0)
            {
                return false;
            }

            return true;
        }

        if (_pauseInput.GetInputPositive(_catCharacter._controller))
        {
            if (Blockers.ContainsKey(_catCharacter._controller) && Blockers[_catCharacter._controller].Count > 0)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public void PauseGame(bool pauseTime = true)
	{
		_screen.SetActive(true);
		SaveManager.GetInstance().SaveRealPlayedTime();
		GameUtil.Input.AddShowCursor(this);
		// Input is disabled only if player 0's default category was enabled, and _hasLockedInput
		// records that so ResumeGame re-enables only input that pausing turned off.
		if (GameUtil.Input.IsEnabled(0, CategoryType.DEFAULT))
		{
            GameUtil.Input.DisableAllPlayersInput();
			_hasLockedInput = true;
		}
		if (pauseTime)
		{
			GameUtil.AddTimeModifier(0);
		}
		if (GamePauseDelegate != null)
		{
			GamePauseDelegate();
		}
		AudioListener.pause = true;
		_isPaused = true;
	}

	public void ResumeGame()
	{
        // ShowCredits hides the first screen, so it is turned back on here and the next pause
        // opens on the main page.
        if (!_firstScreen.activeSelf)
		{
			_firstScreen.SetActive(true);
		}
		_screen.SetActive(false);
		// Clearing the flag now means a second resume does not queue another delayed restore.
		if (_hasLockedInput)
		{
			// Control bug ==> disable input then re-enable should fix it.
			Invoke("RestoreInput", 0.1f);

			_hasLockedInput = false;
		}
		SaveManager.GetInstance().SetLastPausedTime();
		GameUtil.Input.RemoveShowCursor(this);
		GameUtil.RemoveTimeModifier(0);
		AudioListener.pause = false;
		if (GameUnPausedDelegate != null)
		{
			GameUnPausedDelegate();
		}
		_isPaused = false;
	}

	public void RequestVideo(string videoName)
	{
		if (VideoRequest != null)
		{
			VideoRequest(videoName);
		}
	}

	private void RestoreInput()
	{
		GameUtil.Input.EnableAllPlayersInput();
    }

    public void ShowCredits()
    {
        // Pauses without freezing time, then shows the credits in place of the first page.
        PauseGame(false);
        _screen.SetActive(true);
        _firstScreen.SetActive(false);
        _credits.SetActive(true);
    }
}
