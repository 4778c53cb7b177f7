/*
 * Menu option for a player marker with three states, off, boss-only and always-on, stored as two
 * game flags. Start derives the state from the flags, and each cycle steps through the enum with
 * wrap-around. UpdateFlags then rewrites the flags so that, after any cycle, at most one of them
 * is set.
 */
using TMPro;
using UnityEngine;

public class ChangePlayerMarkerMenuAction : BaseMenuAction
{
	public SearchableGameFlag _bossOnlyFlag;

	public SearchableGameFlag _alwaysOnFlag;

	private TextMeshProUGUI _uiText;

	private MarkerState _state;

	protected override void Awake()
	{
		base.Awake();
		// Always taken from a child, as the field is private.
		_uiText = GetComponentInChildren<TextMeshProUGUI>();
	}

	protected override void Start()
	{
		base.Start();
		_state = MarkerState.OFF;
		// Checked first, so if both flags are set the state is boss-only.
		if (GameFlagManager.GetInstance().HasFlag(_bossOnlyFlag))
		{
			_state = MarkerState.BOSS_ONLY;
		}
		else if (GameFlagManager.GetInstance().HasFlag(_alwaysOnFlag))
		{
			_state = MarkerState.ALWAYS_ON;
		}
		UpdateText();
	}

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
		// Steps by enum value: OFF, BOSS_ONLY, ALWAYS_ON, then back to OFF; CycleLeft runs the
		// same order in reverse.
		_state++;
		if (_state > MarkerState.ALWAYS_ON)
		{
			_state = MarkerState.OFF;
		}
		UpdateText();
		UpdateFlags();
		base.CycleRight();
	}

	public override void CycleLeft()
	{
		_state--;
		if (_state < MarkerState.OFF)
		{
			_state = MarkerState.ALWAYS_ON;
		}
		UpdateText();
		UpdateFlags();
		base.CycleLeft();
	}

	private void UpdateText()
	{
		if (!(_uiText != null))
		{
			return;
		}
		switch (_state)
		{
			case MarkerState.OFF:
				_uiText.text = "Menu.Off";
				break;
			case MarkerState.BOSS_ONLY:
				_uiText.text = "Menu.Gameplay.PlayerMarker.BossOnly";
				break;
			case MarkerState.ALWAYS_ON:
				_uiText.text = "Menu.Gameplay.PlayerMarker.AlwaysOn";
				break;
		}
	}

	private void UpdateFlags()
	{
		switch (_state)
		{
			case MarkerState.OFF:
				// Off clears both flags; each other state removes the opposite flag before adding
				// its own.
				GameFlagManager.GetInstance().RemoveFlag(_bossOnlyFlag);
				GameFlagManager.GetInstance().RemoveFlag(_alwaysOnFlag);
				break;
			case MarkerState.BOSS_ONLY:
				GameFlagManager.GetInstance().RemoveFlag(_alwaysOnFlag);
				GameFlagManager.GetInstance().AddFlag(_bossOnlyFlag, false);
				break;
			case MarkerState.ALWAYS_ON:
				GameFlagManager.GetInstance().RemoveFlag(_bossOnlyFlag);
				GameFlagManager.GetInstance().AddFlag(_alwaysOnFlag, false);
				break;
		}
	}

	private enum MarkerState
	{
		OFF,
		BOSS_ONLY,
		ALWAYS_ON
	}
}
