/*
 * Drives rumble on Rewired joysticks and registers itself as GameUtil.VibrationManager. Requests
 * are dropped when vibration is off in the saved options, or while a level transition runs,
 * tracked through the LevelTransitioner events. Each vibration is scaled by an explicit or saved
 * intensity and split between the left and right motors by where the player stands across the
 * camera view.
 */
using Rewired;
using UnityEngine;

public class VibrationManager : MonoBehaviour
{
	[Range(40, 640)]
	[Tooltip("The optimal low frequency for the Switch controllers is 160 Hz")]
	public float _lowFrequency = 80;
	[Range(80, 1280)]
	[Tooltip("The optimal high frequency for the Switch controllers is 320 Hz")]
	public float _highFrequency = 140;
	
	private tk2dSpriteAnimator _animator;
	private tk2dCamera _gameCamera;
	private Transform _playerTransform;
	private bool _isLevelLoading;

	private void Awake()
	{
		GameUtil.VibrationManager = this;
		_gameCamera = GameUtil.ExplorationCamera.GetComponent<tk2dCamera>();

		// The player transform and animator are only found when this object sits under a
		// Rigidbody2D.
		if (GetComponentInParent<Rigidbody2D>())
		{
			_playerTransform = GetComponentInParent<Rigidbody2D>().transform;
			_animator = _playerTransform.GetComponentInChildren<tk2dSpriteAnimator>();
		}
	}

	private void OnEnable()
	{
		LevelTransitioner.GetInstance().LeavingLevel += VibrationManager_LeavingLevel;
		LevelTransitioner.GetInstance().LevelReady += VibrationManager_LevelReady;
	}

	private void VibrationManager_LeavingLevel()
	{
		_isLevelLoading = true;
	}

	private void VibrationManager_LevelReady()
	{
		_isLevelLoading = false;
	}

	private void OnDisable()
	{
		LevelTransitioner.GetInstance().LeavingLevel -= VibrationManager_LeavingLevel;
		LevelTransitioner.GetInstance().LevelReady -= VibrationManager_LevelReady;
	}

	public void StartVibrations(float maxVibrationValue, float duration, int playerId = -1, float vibrationIntensityMultiplier = -1)
	{
		bool vibrationEnabled = SaveManager.GetInstance().GetSaveOptions.vibrationEnabled;
		if (vibrationEnabled && !_isLevelLoading)
		{
			// A player id of -1 sends the request to each player from GetPlayers(false); any other
			// value targets that one id.
			if(playerId == -1)
			{
				foreach (Player currentPlayer in ReInput.players.GetPlayers(false))
				{
					SetVibrationsForPlayer(maxVibrationValue, duration, currentPlayer.id, vibrationIntensityMultiplier);
				}
			}
			else
			{
				SetVibrationsForPlayer(maxVibrationValue, duration, playerId, vibrationIntensityMultiplier);
			}
			
		}
	}

	private void SetVibrationsForPlayer(float maxVibrationValue, float duration, int playerId, float vibrationIntensityMultiplier = -1)
	{
		//Get values between 0 and 1
        Vector2 vibrationValues = GetVibrationValues(playerId);
		// Any non-negative multiplier replaces the saved intensity. Example: max 1, saved
		// intensity 0.5 and values (1, 0.33) give motors 0.5 and about 0.17.
		if(vibrationIntensityMultiplier >= 0)
		{
			maxVibrationValue = maxVibrationValue * vibrationIntensityMultiplier;
		}
		else
		{
			maxVibrationValue = maxVibrationValue * SaveManager.GetInstance().GetSaveOptions.vibrationIntensity;
		}
		// Negative durations become 0.1 s; a duration of exactly 0 passes, and the check below
		// then skips every joystick.
		if(duration < 0)
		{
			duration = 0.1f;
		}
		foreach (Joystick joystick in ReInput.players.GetPlayer(playerId).controllers.Joysticks)
		{
			// Only the most recently used controller vibrates; the player's other joysticks stay
			// still.
			if (joystick.supportsVibration&&duration>0&&ReInput.controllers.GetLastActiveController() == joystick)
			{
				joystick.SetVibration(maxVibrationValue * vibrationValues.x,
									maxVibrationValue * vibrationValues.y,
									duration, duration);
			}
		}
	}

	public void StopVibrations(int playerId = -1)
	{
		if (ReInput.isReady)
		{
			foreach (Player player in ReInput.players.Players)
			{
				// A player id of -1 stops every player's joysticks; nothing happens before Rewired
				// is ready.
				if(playerId == -1 || playerId == player.id)
				{
					foreach (Joystick joystick in player.controllers.Joysticks)
					{
						if (joystick.supportsVibration)
						{
							joystick.StopVibration();
						}
					}
				}
			}
		}
	}

	private int GetPlayerId()
	{
		AdditionalPlayerController playerController;
		if (_playerTransform)
		{
			playerController = _playerTransform.GetComponent<AdditionalPlayerController>();
		}
		else
		{
			_playerTransform = GetComponentInParent<Rigidbody2D>().transform;
			playerController = _playerTransform.GetComponent<AdditionalPlayerController>();
		}

		if (playerController)
		{
			// Offset by one so an additional player never maps to 0, which GetVibrationValues
			// treats as the main player.
			return playerController._playerId + 1;
		}

		return 0;
	}

	/*
    Returns theintensity of the vibration on the left and right side of the controller, wich is determined with the distance to the active player
    A player closer to the left will mean a higher intesity in the left side of the controller and vice versa.
    */
    private Vector2 GetVibrationValues(int playerId)
	{
		Vector2 vibrationValues = new Vector2(0, 0);
		
		Vector3 playerPosition;
		if(playerId == 0)
		{
			playerPosition = GameUtil.PlayerObject.transform.position;
		}
		else
		{
			playerPosition = GameUtil.CatObject.transform.position;
		}
		Vector3 screenCenter = _gameCamera.transform.parent.position;
		Vector3 screenLeft = screenCenter - new Vector3(Mathf.Abs(_gameCamera.ScreenExtents.x), 0, 0);
		Vector3 screenRight = screenCenter + new Vector3(Mathf.Abs(_gameCamera.ScreenExtents.x), 0, 0);

		// Each motor grows with the distance to the opposite edge, over 0.75 of the view width.
		// With edges at -10 and 10 the divisor is 15: a player at 0 gives 0.67 to both, and one at
		// -10 gives left 20/15, clamped to 1, and right 0.
		vibrationValues.x = Mathf.Abs(playerPosition.x - screenRight.x) / Mathf.Abs(0.75f * (screenRight.x - screenLeft.x));
		vibrationValues.y = Mathf.Abs(playerPosition.x - screenLeft.x) / Mathf.Abs(0.75f * (screenRight.x - screenLeft.x));

		//The intensity scale only goes from 0 to 1
		vibrationValues.x = (vibrationValues.x) > 1 ? 1.0f : vibrationValues.x;
		vibrationValues.y = (vibrationValues.y) > 1 ? 1.0f : vibrationValues.y;
		return vibrationValues;
	}
	
}
