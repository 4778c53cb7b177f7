/*
 * Sits the player or cat character on a seat. It picks the sit clip by which character interacts,
 * shows a front sprite and puts the character in a SortingGroup on a chosen layer. While sitting,
 * Update lets the cat join once the sit clip fires "CatCanJoin" and the cat is close. When the DLC
 * flag is set at night, it also fades SFX out and sets stargazing and camera-bound flags after a
 * delay. Cancelling locks, plays _sitToIdle on the character (and the cat), and that clip's
 * "CanEnd" event unlocks. OnInteractionEnd and OnDisable undo the flags, SFX volume and physics
 * changes.
 */
using System.Collections;
using UnityEngine.Rendering;
using UnityEngine;

public class SitInteractionResponse : InteractionResponse
{
	public string _stellaSit;
	public string _stellaSitWithCat;
	public string _catSit;
	public string _sitToIdle;
	public GameObject _frontSprite;
	public Transform _buttPosition;
	public bool _forceSitPosition = false;
	public string _sortingLayerToPutStella = "Midground_Behind_Cylevo";
	public int _orderInLayer = 0;
	public float _fadeSFXTime = 2f;

	public bool _zoomOutWhenSitDown = true;
	public float _timeBeforeZoomOut = 1.5f;
	public float _timeBeforeHideInside = 4f;

	/// <summary>
	/// Taken from GameUtil.CatCharacter in Awake and shared across interactions.
	/// </summary>
	BehaviourManager _catBehaviourManager;
	bool _catJoined;
	bool _catCanJoin;
	/// <summary>
	/// Maximum world distance between cat and seated character for the cat to join.
	/// </summary>
	const float _minDistanceCatJoin = 3.8f;

	private bool _hasCancelled;
	private SortingGroup _sortingGroup;

	/// <summary>
	/// Time.time at start; Update waits _timeBeforeZoomOut seconds after it before the night
	/// effects.
	/// </summary>
	private float _timeStarted;
	private SeeInsideMask _insideMask;
	private bool _hidInside;

	/// <summary>
	/// Mixer SFX value saved before fading out, and faded or set back by TurnSFXBackOn.
	/// </summary>
	private float _saveSFXVolume;
	private bool _sfxTurnedOff;

	void Awake()
	{
        _catBehaviourManager = GameUtil.CatCharacter._behaviourManager;
 	}

	protected override void OnInteractionStart()
	{
		_sfxTurnedOff = false;

		_hasCancelled = false;
		_catJoined = false;
		_catCanJoin = false;
		_hidInside = false;

		_timeStarted = Time.time;
		if(_zoomOutWhenSitDown && interactingCharacter.transform.position.y > 1000f)
		{
			_insideMask = transform.root.GetComponentInChildren<SeeInsideMask>();
		}

		interactingCharacter._animator.NewAnimationStarted += OnAnimationStarted;
		interactingCharacter._animator.AnimationEventTriggered += OnAnimationEvent;
		// Characters other than the player and the cat get no sit clip, but still get the front
		// sprite and sorting group.
		if (interactingCharacter == GameUtil.PlayerCharacter && !string.IsNullOrEmpty(_stellaSit))
		{
			interactingCharacter._animator.Play(_stellaSit);
		}
		else if (interactingCharacter == GameUtil.CatCharacter && !string.IsNullOrEmpty(_catSit))
		{
			interactingCharacter._animator.Play(_catSit);
		}

		if(_frontSprite != null)
		{
			_frontSprite.SetActive(true);
		}

		_sortingGroup = interactingCharacter.gameObject.AddComponent<SortingGroup>();
		_sortingGroup.sortingLayerName = _sortingLayerToPutStella;
		_sortingGroup.sortingOrder = _orderInLayer;
	}	
	
	private void OnAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// The raise is undone in InteractCancel by subtracting the same local y. Example: y 4 with
		// local y 0.6 goes to 4.6, and a cancel returns it to 4.0.
		if(clip.name == _stellaSit && interactingCharacter == GameUtil.PlayerCharacter && _forceSitPosition)
		{
			interactingCharacter._physicsManager.isFlying = true;
			interactingCharacter._physicsManager._bodyCollider.enabled = false;
			interactingCharacter.transform.position = new Vector2(interactingCharacter.transform.position.x, 
				interactingCharacter.transform.position.y + _buttPosition.localPosition.y);
		}
	}

	private void OnAnimationEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int eventValue, string eventName)
	{
		// The CatCanJoin event only opens the window; the join itself happens in Update.
		if(clip.name == _stellaSit && eventName == "CatCanJoin")
		{
			_catCanJoin = true;
		}
		else if(clip.name == _sitToIdle && eventName == "CanEnd")
		{
			Unlock();
		}
	}

	/// <summary>
	/// When the cat's _sitToIdle reaches CanEnd, the cat's animation control is returned and this
	/// handler removes itself, so it acts once per cancel.
	/// </summary>
	private void OnCatAnimationEventTrigger(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int eventValue, string eventName)
	{
		if(clip.name == _sitToIdle && eventName == "CanEnd")
		{
			_catBehaviourManager.ReturnControlOfAnimation();
			_catBehaviourManager._animator.AnimationEventTriggered -= OnCatAnimationEventTrigger;
		}
	}

	public override void InteractCancel()
	{
		// _hasCancelled makes the stand-up sequence run once. Lock stays until the _sitToIdle
		// CanEnd event calls Unlock.
		if (_cancelable && !_hasCancelled)
		{
			_hasCancelled = true;
			Lock();
			GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_BOAT_CAMERA_SHOW_ALL_MANUAL);
			if(_forceSitPosition)
			{
				interactingCharacter.transform.position = new Vector2(interactingCharacter.transform.position.x,
					interactingCharacter.transform.position.y - _buttPosition.localPosition.y);
			}

			if(!string.IsNullOrEmpty(_sitToIdle))
			{
				interactingCharacter._animator.Play(_sitToIdle);
			}

			// Outside co-op the cat stands up too. Its SIT flag is cleared, and if _sitToIdle is
			// set it plays that clip under taken control until OnCatAnimationEventTrigger returns
			// it.
			if(!GameUtil.CoopMode && _catBehaviourManager != null)
			{
				_catBehaviourManager.RemoveBehaviourFlag(BehaviourFlag.SIT);
				if (!string.IsNullOrEmpty(_sitToIdle))
				{
					_catBehaviourManager.TakeControlOfAnimation();
					_catBehaviourManager._animator.Play(_sitToIdle);
					_catBehaviourManager._animator.AnimationEventTriggered += OnCatAnimationEventTrigger;
				}
			}

			if(_frontSprite != null)
			{
				_frontSprite.SetActive(false);
			}

			Destroy(_sortingGroup);
		}
		base.InteractCancel();
	}

	void Update()
	{
		// Nothing here runs while locked, so it stops once a cancel has begun.
		if(running && !locked)
		{
			if (_zoomOutWhenSitDown && GameFlagManager.GetInstance().HasFlag(GameFlag.UNLOCK_DLC1))
			{
				// Night window on the looping clock, wrapping past midnight. Example: 23.0 and 2.0
				// count, while 6.0 and 12.0 do not.
				if (GameUtil.DayScheduleManager.loopingTime >= 21.5f ||
					GameUtil.DayScheduleManager.loopingTime < 6f)
				{
					// Example: with the default 1.5, sitting at night triggers once Time.time
					// reaches start plus 1.5, unless an event, welcome or build mode flag is set.
					if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_UNIVERSAL_SPIRIT_GETTING_WELCOMED) &&
						!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_IN_EVENT) &&
						!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_OPENED) &&
						Time.time - _timeStarted >= _timeBeforeZoomOut)
					{
						if (!_sfxTurnedOff)
						{
							TurnOffSFX();
						}

						// Checked every frame, but each flag is added only if missing.
						if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_PLAYER_CAMERA_BOUND))
						{
							GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_DISABLE_PLAYER_CAMERA_BOUND, true);
						}

						if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_STARGAZING))
						{
							GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_STELLA_STARGAZING, true);
						}
					}
				}
				else
				{
					// Outside the window the flags are cleared and SFX restored, so sitting
					// through the end of night reverses the effects.
					GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_STARGAZING);
					GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_DISABLE_PLAYER_CAMERA_BOUND);

					if (_sfxTurnedOff)
					{
						TurnSFXBackOn();
					}
				}
			}

			// The cat joins once per interaction: outside co-op, after CatCanJoin, and within 3.8
			// units. It is snapped onto the character, given SIT and a target, and the seated clip
			// switches to _stellaSitWithCat.
			if (!GameUtil.CoopMode && _catBehaviourManager != null && _catCanJoin && !_catJoined && Vector2.Distance(GameUtil.CatObject.transform.position,
				interactingCharacter.transform.position) < _minDistanceCatJoin)
			{
				_catBehaviourManager.AddBehaviourFlag(BehaviourFlag.SIT);
				GameUtil.CatObject.transform.position = interactingCharacter.transform.position;
				_catBehaviourManager.behaviourTarget = interactingCharacter.transform.position;
				if (!string.IsNullOrEmpty(_stellaSitWithCat))
				{
					interactingCharacter._animator.Play(_stellaSitWithCat);
				}
				_catJoined = true;
			}
		}
	}

	protected override void OnInteractionEnd()
	{
		GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_STARGAZING);
		if (_sfxTurnedOff) TurnSFXBackOn();
		if (_sortingGroup != null)
		{
			Destroy(_sortingGroup);
		}
		// Physics is reset even when _forceSitPosition was off.
		interactingCharacter._physicsManager.isFlying = false;
		interactingCharacter._physicsManager._bodyCollider.enabled = true;
		interactingCharacter._animator.NewAnimationStarted -= OnAnimationStarted;
		interactingCharacter._animator.AnimationEventTriggered -= OnAnimationEvent;

		GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_DISABLE_PLAYER_CAMERA_BOUND);
	}

	void TurnOffSFX()
	{
		// The current volume is stored first so TurnSFXBackOn can return to it after fading toward
		// ConvertAudioFloatToVolume(0f).
		GameUtil.audioMusic.audioMixer.GetFloat("SFXVolume", out _saveSFXVolume);
		StartCoroutine(FadeSFXVolumeTo(SaveOptions.ConvertAudioFloatToVolume(0f)));
		_sfxTurnedOff = true;
	}

	void TurnSFXBackOn()
    {
	    // A coroutine can't start on an inactive GameObject, so an inactive object sets the saved
	    // volume directly.
	    if (gameObject.activeInHierarchy)
	      {
		      StartCoroutine(FadeSFXVolumeTo(_saveSFXVolume));      
	      }
	    else
	    {
		    GameUtil.audioMusic.audioMixer.SetFloat("SFXVolume", _saveSFXVolume);
	    }
        _sfxTurnedOff = false;
    }

	/// <summary>
	/// The start value is re-read from the mixer every frame, so each step lerps from the current
	/// value by elapsed/_fadeSFXTime and eases out. Example: with 2 seconds, at 1 second the factor
	/// is 0.5 of the remaining gap. The final SetFloat lands exactly on the target.
	/// </summary>
	private IEnumerator FadeSFXVolumeTo(float targetSFXVolume)
	{
		float currentSFXVolume;
		GameUtil.audioMusic.audioMixer.GetFloat("SFXVolume", out currentSFXVolume);
		var elapsedTime = 0.0f;

		while (elapsedTime < _fadeSFXTime)
		{
			var newVolume = Mathf.Lerp(currentSFXVolume, targetSFXVolume, (elapsedTime / _fadeSFXTime));
			GameUtil.audioMusic.audioMixer.SetFloat("SFXVolume", newVolume);
			GameUtil.audioMusic.audioMixer.GetFloat("SFXVolume", out currentSFXVolume);
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		GameUtil.audioMusic.audioMixer.SetFloat("SFXVolume", targetSFXVolume);
		yield return null;
	}

	/// <summary>
	/// Repeats the SFX and flag cleanup of OnInteractionEnd when the component is disabled.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		if (_sfxTurnedOff) TurnSFXBackOn();
		GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_STARGAZING);
		GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_DISABLE_PLAYER_CAMERA_BOUND);
	}
}
