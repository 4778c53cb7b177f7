/*
 * Menu option that cycles through the localization locales and shows the display name of the
 * chosen one. Start builds the locale list and points the index at the current locale. Each later
 * enable re-syncs the index. Font updates redraw the label while the option is enabled. Other code
 * reads the choice back as a locale code through SelectedLocale.
 */
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;

public class ChangeSubtitleLanguageMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	private List<Locale> _availableLanguages = new List<Locale>();

	private int _selectedLanguage;

	private bool _isInitialized;

	protected override void Awake()
	{
		base.Awake();
		if (_uiText == null)
		{
			_uiText = GetComponentInChildren<TextMeshProUGUI>();
		}
	}

	protected override void Start()
	{
		base.Start();
		_isInitialized = true;
		FillAvailableLanguagesList();
		SetAppliedLocale();
		UpdateText();
	}

	private void FillAvailableLanguagesList()
	{
		foreach (string availableLocale in Localization.AvailableLocales)
		{
			// Outside dev mode, the master locale (when one is set) is left out of the list; in
			// dev mode every locale is kept. Duplicates are skipped through struct equality, which
			// compares both code and name.
			if (!(!PlatformManager.Instance.isDevMode && Localization.Settings.HasMasterLocale && Localization.Settings.MasterLocale == availableLocale))
			{
				Locale item = new Locale(availableLocale, Localization.GetLocaleInfo(availableLocale).displayName);
				if (!_availableLanguages.Contains(item))
				{
					_availableLanguages.Add(item);
				}
			}
		}
	}

	private void SetAppliedLocale()
	{
		// If the current locale is not in the list, _selectedLanguage keeps its previous value,
		// which is 0 on the first call.
		for (int i = 0; i < _availableLanguages.Count; i++)
		{
			if (Localization.CurrentLocale == _availableLanguages[i].code)
			{
				_selectedLanguage = i;
				break;
			}
		}
	}

	private void OnEnable()
	{
		// Skipped until Start has run, because the list is only filled there. The FontUpdated
		// subscription is added on every enable and removed in OnDisable.
		if (_isInitialized)
		{
			SetAppliedLocale();
			UpdateText();
		}
		GameUtil.FontManager.FontUpdated += UpdateText;
	}

	private void OnDisable()
	{
		GameUtil.FontManager.FontUpdated -= UpdateText;
	}

	public override void Activate()
	{
		CycleRight();
	}

	public override void CycleRight()
	{
		_selectedLanguage++;
		// Wraps around: with 3 locales, index 2 moves to 0, and CycleLeft moves 0 to 2.
		if (_selectedLanguage >= _availableLanguages.Count)
		{
			_selectedLanguage = 0;
		}
		UpdateText();
		base.CycleRight();
	}

	public override void CycleLeft()
	{
		_selectedLanguage--;
		if (_selectedLanguage < 0)
		{
			_selectedLanguage = _availableLanguages.Count - 1;
		}
		UpdateText();
		base.CycleLeft();
	}

	private void UpdateText()
	{
		if (_uiText != null)
		{
			_uiText.text = _availableLanguages[_selectedLanguage].name;
		}
	}

	public string SelectedLocale()
	{
		// Fills the list on demand when this is called before Start has run.
		if (_availableLanguages == null || _availableLanguages.Count == 0)
		{
			FillAvailableLanguagesList();
		}
		return _availableLanguages[_selectedLanguage].code;
	}

	private struct Locale
	{
		public string code;

		public string name;

		public Locale(string code, string name)
		{
			this.code = code;
			this.name = name;
		}
	}
}
