/*
 * Menu toggle for map mouse control. The saved option is read only in Start, where
 * APPLICATION_DEFAULT counts as enabled. Cycling flips the flag, and isEnabled converts it back to
 * the option enum.
 */
using TMPro;
using UnityEngine;

public class ChangeMapMouseControlMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	public LocalizedString _enabledString;

	public LocalizedString _disabledString;

	private bool _enabled;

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
		_enabled = SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.APPLICATION_DEFAULT || SaveManager.GetInstance().GetSaveOptions.mapMouseControlEnabled == MapMouseControlEnabled.ENABLED;
		UpdateText();
	}

	/// <summary>
	/// Redraws without rereading the save, so the label keeps the last toggled value.
	/// </summary>
	private void OnEnable()
	{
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
		if (_uiText != null)
		{
			_uiText.text = (string)(_enabled ? _enabledString : _disabledString);
		}
	}

	/// <summary>
	/// Returns only ENABLED or DISABLED, so a saved APPLICATION_DEFAULT reads back as ENABLED even
	/// if it was never toggled.
	/// </summary>
	public MapMouseControlEnabled isEnabled
	{
		get
		{
			if (!_enabled)
			{
				return MapMouseControlEnabled.DISABLED;
			}
			return MapMouseControlEnabled.ENABLED;
		}
	}
}
