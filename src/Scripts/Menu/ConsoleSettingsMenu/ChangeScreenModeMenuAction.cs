/*
 * Menu toggle between fullscreen and windowed labels, read from Screen.fullScreen in Start and
 * OnEnable. Both cycle directions just flip the flag, which is exposed through isFullScreen;
 * nothing here changes the screen mode.
 */
using TMPro;
using UnityEngine;

public class ChangeScreenModeMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	public LocalizedString _fullScreen;

	public LocalizedString _windowed;

	public GameObject _resolution;

	private bool _isFullscreen;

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
		_isFullscreen = Screen.fullScreen;
		UpdateText();
	}

	private void OnEnable()
	{
		_isFullscreen = Screen.fullScreen;
		// On UWP the resolution option is shown only while windowed, and Cycle keeps it in step
		// after each flip.
		if (GameUtil.GetPlatformType(false) == PlatformType.UWP)
		{
			_resolution.SetActive(!_isFullscreen);
		}
		UpdateText();
	}

	public override void Activate()
	{
		CycleRight();
	}

	public override void CycleRight()
	{
		Cycle();
		base.CycleRight();
	}

	public override void CycleLeft()
	{
		Cycle();
		base.CycleLeft();
	}

	private void Cycle()
	{
		_isFullscreen = !_isFullscreen;
		UpdateText();

		if (GameUtil.GetPlatformType(false) == PlatformType.UWP)
		{
			_resolution.SetActive(!_isFullscreen);
		}
	}

	private void UpdateText()
	{
		if (_uiText != null)
		{
			_uiText.text = (string)(_isFullscreen ? _fullScreen : _windowed);
		}
	}

	public bool isFullScreen => _isFullscreen;
}
