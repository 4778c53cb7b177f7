/*
 * Runs a challenge that the player wins either by beating a time limit or by collecting enough
 * items, shows its progress in a text, and decides success or failure. StartCountingProgress
 * starts the countdown or the item count and fades the display in. ItemCollected and Update
 * refresh the text while the challenge runs, and CalculateSuccess ends the attempt. The limits and
 * the failure count live in _saveProgress, which NewSerializable fills from the inspector values
 * and which round-trips through Serialize and Deserialize. A yes answer to the make-easier event
 * loosens those limits once enough failures have been counted.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class EventProgressCounter : SerializableObject
{	
	
	public int _successNbItemsToCatch;
	public bool _successAfterTime;
	public float _timeToSucceed;
	/// <summary>
	/// Compared with the saved nbTimesFailed; fewer failures than this make a yes answer change
	/// nothing.
	/// </summary>
	public int _failNumberToMakeEasier = 3;
	public int _itemsToCatchToRemoveToMakeEasier = 1;
	public float _timeToAddToMakeEasier = 30f;
	public GameFlag _flagOnSuccess;
	public GameEventType _eventOnSuccess;
	public GameEventType _eventOnFail;

	public TMP_Text _text;
	public FadeEverything _fadeInSequence;
	public FadeEverything _fadeOutSequence;
	public UnityEvent EventOnAnswerYesNo;
	
	int _totalItems;
	int _collectedItems;
	
	/// <summary>
	/// Zero means no timed run has started; Update and CalculateSuccess both check for it.
	/// </summary>
	float _timeStarted;
	/// <summary>
	/// Latches once set and is cleared only in OnEnable.
	/// </summary>
	bool _succeeded;
	public int TotalItems => _totalItems;
	
	/// <summary>
	/// CalculateSuccess turns this off so the countdown text freezes at the moment the attempt
	/// ended.
	/// </summary>
	bool _updateTimeText;

	public SavedEventProgress _saveProgress = new SavedEventProgress();

	[System.Serializable]
	public class SavedEventProgress
	{
		public float timeToSucceed;
		public int nbItemsToCatch;
		public int nbTimesFailed;

		public SavedEventProgress()
		{
			nbTimesFailed = 0;
		}

		public SavedEventProgress(float timeToSucceed, int nbItemsToCatch)
		{
			this.timeToSucceed = timeToSucceed;
			this.nbItemsToCatch = nbItemsToCatch;
			nbTimesFailed = 0;
		}
	}
	
	void OnEnable()
	{
		GameUtil.EventManager.SubscribeToEvent(GameEventType.DOG_MAKE_HARD_EVENT_EASIER_YES, OnAnswerMakeEasierYesNo);
		GameUtil.EventManager.SubscribeToEvent(GameEventType.DOG_MAKE_HARD_EVENT_EASIER_NO, OnAnswerMakeEasierYesNo);
		
		_succeeded = false;
		_timeStarted = 0;
		_updateTimeText = true;
		_totalItems = 0;
		_collectedItems = 0;

		_fadeInSequence.gameObject.SetActive(false);
		_fadeOutSequence.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DOG_MAKE_HARD_EVENT_EASIER_YES, OnAnswerMakeEasierYesNo);
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DOG_MAKE_HARD_EVENT_EASIER_NO, OnAnswerMakeEasierYesNo);
	}

	void OnAnswerMakeEasierYesNo(GameEventType gameEvent, IGameEventParams eventParams)
	{
		// Both answers arrive here, but only a yes changes the limits, and only when there are
		// enough failures: with a threshold of 3, two failures leave the limits as they are.
		// EventOnAnswerYesNo fires for either answer.
		if (gameEvent == GameEventType.DOG_MAKE_HARD_EVENT_EASIER_YES && _saveProgress.nbTimesFailed >= _failNumberToMakeEasier)
		{
			if (_successAfterTime)
			{
				_saveProgress.timeToSucceed += _timeToAddToMakeEasier;
				// The new limit goes out in whole minutes, rounded down: 100 s plus 30 s gives 130
				// s, which is sent as "2".
				int timeInMinutes = Mathf.FloorToInt(_saveProgress.timeToSucceed / 60f);
				GameUtil.EventManager.FireEvent(GameEventType.DARK_DRAGON_CHANGE_TIME, new GenericGameEventParams(timeInMinutes.ToString()));
			}
			else
			{
				_saveProgress.nbItemsToCatch -= _itemsToCatchToRemoveToMakeEasier;
				// Clamped at zero, so CalculateSuccess then succeeds with any count, including
				// none.
				if (_saveProgress.nbItemsToCatch <= 0)
					_saveProgress.nbItemsToCatch = 0;
			}
		}
		EventOnAnswerYesNo.Invoke();
	}

	public void ItemCollected()
	{
		_collectedItems++;
		// Shows collected over required, for example "4/10".
		SetCountText(_collectedItems);
	}

	public void ItemSpawned()
	{
		// Only exposed through TotalItems; the success check does not use it.
		_totalItems++;
	}
	
	public void StartCountingProgress()
	{
		if (_successAfterTime) {
			_updateTimeText = true;
			// A nonzero start time is what lets Update begin refreshing the countdown.
			_timeStarted = Time.time;
			SetTimeText(true);
		}
		else
			SetCountText(0);
		
		ToggleFade(true);
		
	}

	public void ToggleFade(bool fadeIn)
	{
		_fadeInSequence.gameObject.SetActive(fadeIn);
		_fadeOutSequence.gameObject.SetActive(!fadeIn);
	}

	void SetCountText(int itemsCollected)
	{
		string str = itemsCollected + "/" + _saveProgress.nbItemsToCatch.ToString();
		_text.text = str;
	}

	void SetTimeText(bool isStart = false)
	{
		float secondsPassed = Time.time - _timeStarted;
		// Remaining time is the limit minus the elapsed time: a 90 s limit after 30 s shows
		// "01:00:00" (minutes, seconds, hundredths). isStart shows the full limit instead, and
		// negative values clamp to zero.
		float time = _saveProgress.timeToSucceed - secondsPassed;
		if (isStart)
			time = _saveProgress.timeToSucceed;
		
		if (time < 0)
			time = 0;
				
		string timeStr = System.TimeSpan.FromSeconds(time).ToString(@"mm\:ss\:ff", CultureInfo.InvariantCulture);
		
		_text.text = timeStr;
	}

	void Update()
	{
		// Refreshes only in timed mode, after StartCountingProgress and until CalculateSuccess
		// stops it.
		if (_successAfterTime && _timeStarted != 0 && _updateTimeText)
		{
			SetTimeText();
		}
	}
	
	public void CalculateSuccess()
	{
		if (_successAfterTime)
		{
			_updateTimeText = false;
			// Succeeds if the call comes within the limit after a real start: with a 60 s limit, a
			// call at 45 s succeeds and a call at 75 s fails.
			if (Time.time - _timeStarted <= _saveProgress.timeToSucceed && _timeStarted != 0 && !_succeeded)
			{
				_succeeded = true;
			}
		}
		else
		{
			// Count mode compares collected items against the saved requirement, which the
			// make-easier answer may have lowered.
			if (_collectedItems >= _saveProgress.nbItemsToCatch && !_succeeded)
			{
				_succeeded = true;
			}
		}

		if (_succeeded)
		{
			GameFlagManager.GetInstance().AddFlag(_flagOnSuccess, false);
			GameUtil.EventManager.FireEvent(_eventOnSuccess);
			// Success also raises the same UnityEvent that the make-easier answer raises.
			EventOnAnswerYesNo.Invoke();
		}
		else
		{
			// Each failure raises the count that the make-easier threshold is tested against.
			_saveProgress.nbTimesFailed++;
			GameUtil.EventManager.FireEvent(_eventOnFail);
		}
	}
	
	public override byte[] Serialize()
	{
		return DataSerializer.Serialize<EventProgressCounter.SavedEventProgress>(_saveProgress);
	}

	public override void Deserialize(byte[] data)
	{
		_saveProgress = DataSerializer.Deserialize<EventProgressCounter.SavedEventProgress>(data);
	}
	
	public override void NewSerializable()
	{
		// A fresh save takes its limits from the inspector and starts with no failures.
		_saveProgress = new EventProgressCounter.SavedEventProgress(_timeToSucceed, _successNbItemsToCatch);
	}
}
