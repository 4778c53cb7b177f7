/*
 * Menu toggle for vibration. It reads the saved vibrationEnabled option on start and on every
 * enable, flips the value on activation or when cycling in either direction, and exposes the
 * pending value through Enabled.
 */
using TMPro;
using UnityEngine;

public class ChangeVibrationStateMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	public LocalizedString _enabledString;

	public LocalizedString _disabledString;

	private bool _enabled;

	public bool Enabled => _enabled;

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		_enabled = SaveManager.GetInstance().GetSaveOptions.vibrationEnabled;
		UpdateText();
	}

	private void OnEnable()
	{
		// Rereading on enable resets the toggle to the saved option each time the menu is shown.
		_enabled = SaveManager.GetInstance().GetSaveOptions.vibrationEnabled;
		UpdateText();
	}

	public override void Activate()
	{
		CycleRight();
	}

	public override void CycleRight()
	{
		_enabled = !_enabled;
		UpdateText();
		base.CycleRight();
	}

	public override void CycleLeft()
	{
		_enabled = !_enabled;
		UpdateText();
		base.CycleLeft();
	}

	private void UpdateText()
	{
		// Unlike the sibling actions, Awake here does not look for a child label, so _uiText must
		// be assigned or no text is shown.
		if (_uiText != null)
		{
			_uiText.text = (_enabled ? _enabledString : _disabledString);
		}
	}
}
