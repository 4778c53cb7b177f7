/*
 * Menu toggle between low and high texture quality. Start and every enable read
 * QualitySettings.masterTextureLimit, and both cycle directions flip the flag and relabel. The
 * choice is exposed through useHalfSizeTexture.
 */
using TMPro;
using UnityEngine;

public class ChangeTextureQualityMenuAction : BaseMenuAction
{
	public TextMeshProUGUI _uiText;

	public LocalizedString _lowString;

	public LocalizedString _highString;

	private bool _halfSizeTexture;

	public bool useHalfSizeTexture => _halfSizeTexture;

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
		// Any nonzero limit counts as low, e.g. 1 (half resolution) or 2 (quarter) both show the
		// low label.
		_halfSizeTexture = ((QualitySettings.masterTextureLimit != 0) ? true : false);
		UpdateText();
	}

	private void OnEnable()
	{
		_halfSizeTexture = ((QualitySettings.masterTextureLimit != 0) ? true : false);
		UpdateText();
	}

	public override void Activate()
	{
		CycleRight();
	}

	public override void CycleRight()
	{
		_halfSizeTexture = !_halfSizeTexture;
		UpdateText();
		base.CycleRight();
	}

	public override void CycleLeft()
	{
		_halfSizeTexture = !_halfSizeTexture;
		UpdateText();
		base.CycleLeft();
	}

	private void UpdateText()
	{
		if (_uiText != null)
		{
			_uiText.text = (_halfSizeTexture ? _lowString : _highString);
		}
	}
}
