/*
 * Menu toggle for texture mipmap streaming that shows an enabled or disabled label, and shows the
 * memory budget button only while the option is enabled. The flag is read from
 * QualitySettings.streamingMipmapsActive in Start and exposed through isEnabled.
 */
using TMPro;
using UnityEngine;

public class ChangeTextureStreamingMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	public LocalizedString _enabledString;

	public LocalizedString _disabledString;

	public GameObject _memoryBudgetButton;

	private bool _enabled;

	public bool isEnabled => _enabled;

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
		_enabled = QualitySettings.streamingMipmapsActive;
		UpdateText();
	}

	private void OnEnable()
	{
		// Unlike Start, enabling only redraws from the stored flag, so a setting changed elsewhere
		// after Start is not reread.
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
			_uiText.text = (_enabled ? _enabledString : _disabledString);
		}
		// The button is optional; when it is not assigned, this step is skipped.
		if ((bool)_memoryBudgetButton)
		{
			_memoryBudgetButton.SetActive(_enabled);
		}
	}
}
