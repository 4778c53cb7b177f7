/*
 * Runs startup loading through SaveManager as a chain: user info, then options, then the three
 * save files, then activation of a target object once a minimum real-time delay has passed. Awake
 * or Start begins the chain depending on _loadOnAwake, and OnEnable can restart it. Each step
 * subscribes to the next SaveManager completion event. The two loaded flags track progress so that
 * saves wait for every requested step.
 */
using Rewired;
using UnityEngine;

public class ComplexLoadOnStart : MonoBehaviour
{
	private void Start()
	{
		if (!this._loadOnAwake)
		{
			this.StartLoading();
		}
	}

	private void Awake()
	{
		if (this._loadOnAwake)
		{
			this.StartLoading();
		}
	}

	private void OnEnable()
	{
		if (this._reloadOnEnable)
		{
			// Reload is skipped until an earlier load has finished at least one step, so the first
			// enable does not start a second load. Invoke finds the method by name, so renaming
			// StartLoading breaks this.
			if (this._userInfoLoaded || this._optionsLoaded)
			{
				base.Invoke("StartLoading", 0.01f);
			}
		}
	}

	private void StartLoading()
	{
		DebugExtensions.Logging.LogExtensions.PlayerLog("INIT: begin loading files...", null);
		this._startLoadingTime = Time.realtimeSinceStartup;
		// With neither user info nor options requested, the save files load directly and
		// DoneLoading runs in the same call.
		if (!this._loadUserInfo && !this._loadOptions)
		{
			SaveManager.GetInstance().LoadGameFile(2, null, true, false);
			SaveManager.GetInstance().LoadGameFile(1, null, true, false);
			SaveManager.GetInstance().LoadGameFile(0, null, true, true);
			this.DoneLoading();
			return;
		}
		this._userInfoLoaded = false;
		this._optionsLoaded = false;
		// Subscribed before loading starts, so a completion raised during the load call is still
		// received.
		SaveManager.GetInstance().UserInfoLoadingComplete += this.UserInfoLoadingComplete;
		if (this._loadUserInfo)
		{
			SaveManager.GetInstance().LoadUserInfo();
		}
		else
		{
			SaveManager.GetInstance().OptionsLoadingComplete += this.OptionLoadingComplete;
			SaveManager.GetInstance().LoadOptionsFile();
		}
	}

	private void OnDestroy()
	{
		SaveManager.GetInstance().UserInfoLoadingComplete -= this.UserInfoLoadingComplete;
		SaveManager.GetInstance().OptionsLoadingComplete -= this.OptionLoadingComplete;
	}

	private void DoneLoading()
	{
		DebugExtensions.Logging.LogExtensions.PlayerLog("INIT: Done loading everything...", null);
		SaveManager.GetInstance().UserInfoLoadingComplete -= this.UserInfoLoadingComplete;
		SaveManager.GetInstance().OptionsLoadingComplete -= this.OptionLoadingComplete;
		// Example: an _enablingDelay of 2 with loading that took 0.5 seconds leaves 1.5, so
		// EnableObject is invoked then; zero or less enables at once.
		float remainingDelay = this._enablingDelay - (Time.realtimeSinceStartup - this._startLoadingTime);
		if (remainingDelay > 0f)
		{
			base.Invoke("EnableObject", remainingDelay);
			return;
		}
		this.EnableObject();
	}

	private void EnableObject()
	{
		if (this._enableWhenLoadingDone != null)
		{
			this._enableWhenLoadingDone.SetActive(true);
		}
	}

	private void UserInfoLoadingComplete()
	{
		DebugExtensions.Logging.LogExtensions.PlayerLog("INIT: Done loading user infos...", null);
		// On this path the options event is only subscribed once user info has completed.
		SaveManager.GetInstance().OptionsLoadingComplete += this.OptionLoadingComplete;
		this._userInfoLoaded = true;
		if (this._loadOptions)
		{
			SaveManager.GetInstance().LoadOptionsFile();
			return;
		}
		this.LoadSaves();
	}

	private void OptionLoadingComplete()
	{
		DebugExtensions.Logging.LogExtensions.PlayerLog("INIT: Done loading options...", null);
		this._optionsLoaded = true;
		// When user info was requested, saves load only after it has also finished.
		if (this._userInfoLoaded || !this._loadUserInfo)
		{
			this.LoadSaves();
		}
	}

	private void LoadSaves()
	{
		SaveManager.GetInstance().LoadGameFile(2, null, true, false);
		SaveManager.GetInstance().LoadGameFile(1, null, true, false);
		// On the first load ever, slot 0 is copied into slot 10 and saved, and the persisted flag
		// keeps this from happening again.
		if (!SaveManager.GetInstance().GetSaveOptions.hasLoadedSaveSlots)
		{
			SaveManager.GetInstance().LoadGameFile(0, null, true, true);
			SaveManager.GetInstance().GetSaveOptions.hasLoadedSaveSlots = true;
			SaveManager.GetInstance().SaveOptionsData();
			SaveManager.GetInstance().SetSaveGame(10, SaveManager.GetInstance().GetSaveGame(0));
			SaveManager.GetInstance().SaveGame(10, false, true);
		}
		else
		{
			SaveManager.GetInstance().LoadGameFile(0, null, true, true);
		}
		this.DoneLoading();
	}

	public bool _loadOnAwake = true;

	public bool _reloadOnEnable;

	public GameObject _enableWhenLoadingDone;

	/// <summary>
	/// Minimum seconds, measured in real time from StartLoading, before the target object is
	/// activated.
	/// </summary>
	public float _enablingDelay;

	public bool _loadUserInfo = true;

	public bool _loadOptions = true;

	private bool _userInfoLoaded;

	private bool _optionsLoaded;

	private float _startLoadingTime;
}
