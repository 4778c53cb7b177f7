/*
 * Highlights the menu entry passed to SelectMenuAction. It first restores the Text,
 * TextMeshProUGUI and Image components it styled last time. It then styles those under the new
 * entry with the configured color, size, font, capitals and prefix or suffix. Afterwards, Update
 * starts a coroutine that shows a selector image and moves it with the entry every frame. Runtime
 * switches control that image's position and scale, and SetDefaultImageSettings resets them to the
 * values captured in Start.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChangeTextStyleMenuSelector : BaseMenuSelector
{
	[Header("Font Behavior")]
	public float _fontSizeModifer = 1f;

	public Color _fontColor;

	public Font _font;

	public TMP_FontAsset _TMP_Font;

	public bool _capsLock;

	/// <summary>
	/// On restore, the prefix and suffix are stripped whenever the text still starts or ends with
	/// them, even when _usePrefixAndSuffix is false.
	/// </summary>
	public string _prefix;

	public string _suffix;

	public bool _usePrefixAndSuffix = true;

	[Header("Image Behavior")]
	public Image _selectorImage;

	public bool _changeXPositionOfSelector;

	public bool _addOffsetToPosition;

	public float _selectorImageOffsetX;

	public bool _changeScaleOfImage;

	public Vector2 _selectorImageScale = new Vector2(0.3f, 0.5f);

	/// <summary>
	/// Set by SelectMenuAction and cleared by the next Update, which starts the follow coroutine.
	/// </summary>
	private bool _canShowSelectorImage;

	private Coroutine _showSelectorCoroutine;

	private GameObject _menuObject;

	private Text[] _selectedTexts;

	private TextMeshProUGUI[] _selectedTMPs;

	private Image[] _selectedImages;

	/// <summary>
	/// These are single slots rather than per-component values. When an entry holds several texts,
	/// each one is restored with the values recorded from the last one styled.
	/// </summary>
	private Color _previousColor;

	private Color _previousTMPColor;

	private Color _previousImageColor;

	private int _previousFontSize;

	private float _previousTMPFontSize;

	private float _previousAlpha;

	private Font _previousFont;

	private TMP_FontAsset _previousTMPFont;

	private string _previousString;

	/// <summary>
	/// Captured in Start. The position and scale act as fallbacks in the follow coroutine, and the
	/// flags are what SetDefaultImageSettings restores.
	/// </summary>
	private float _originalSelectorPositionX;

	private Vector2 _originalSelectorScale;

	private bool _originalChangeScale;

	private bool _originalChangePosition;

	private bool _originalAddOffset;

	private bool _originalUsePrefixAndSuffix;

	public void Start()
	{
		_originalSelectorPositionX = _selectorImage.gameObject.transform.position.x;
		_originalSelectorScale = _selectorImage.transform.localScale;
		_originalChangeScale = _changeScaleOfImage;
		_originalAddOffset = _addOffsetToPosition;
		_originalChangePosition = _changeXPositionOfSelector;
		_originalUsePrefixAndSuffix = _usePrefixAndSuffix;
	}

	public void ChangeXPosition(bool changePosition)
	{
		_changeXPositionOfSelector = changePosition;
	}

	public void ApplyOffsetToPosition(bool applyOffset)
	{
		_addOffsetToPosition = applyOffset;
	}

	public void ChangeScaleOfImage(bool changeSize)
	{
		_changeScaleOfImage = changeSize;
	}

	/// <summary>
	/// The follow coroutine reads these flags every frame, so resetting them takes effect on the
	/// next frame.
	/// </summary>
	public void SetDefaultImageSettings()
	{
		_changeScaleOfImage = _originalChangeScale;
		_addOffsetToPosition = _originalAddOffset;
		_changeXPositionOfSelector = _originalChangePosition;
	}

	public void UsePrefixAndSuffix(bool usePrefixAndSuffix)
	{
		_usePrefixAndSuffix = usePrefixAndSuffix;
	}

	public void SetDefaultTextSettings()
	{
		_usePrefixAndSuffix = _originalUsePrefixAndSuffix;
	}

	public override void SelectMenuAction(GameObject menuObject, bool changeText = true, bool changeImage = true)
	{
		// When changeText is false, both text arrays and the styling of the old entry stay as they
		// are.
		if (changeText)
		{
			if (_selectedTexts != null && _selectedTexts.Length > 0)
			{
				Text[] selectedTexts = _selectedTexts;
				foreach (Text text in selectedTexts)
				{
					if (!(text == null))
					{
						text.color = _previousColor;
						text.fontSize = _previousFontSize;
						if (text.font != _previousFont)
						{
							text.font = _previousFont;
						}
						// Stripping before restyling keeps the prefix from stacking when the same
						// entry is selected again, e.g. "> " + "> Play".
						if (_prefix != string.Empty && text.text.StartsWith(_prefix))
						{
							text.text = text.text.Remove(0, _prefix.Length);
						}
						if (_suffix != string.Empty && text.text.EndsWith(_suffix))
						{
							text.text = text.text.Remove(text.text.Length - _suffix.Length);
						}
					}
				}
			}
			// Collected fresh on each call; by default only active Text components under the new
			// entry are found.
			_selectedTexts = menuObject.GetComponentsInChildren<Text>();
			if (_selectedTexts != null && _selectedTexts.Length > 0)
			{
				Text[] selectedTexts = _selectedTexts;
				foreach (Text text2 in selectedTexts)
				{
					if (!(text2 == null))
					{
						_previousColor = text2.color;
						_previousFontSize = text2.fontSize;
						_previousFont = text2.font;
						if (_fontSizeModifer != 1f)
						{
							text2.fontSize = (int)((float)text2.fontSize * _fontSizeModifer);
						}
						text2.color = _fontColor;
						if (_capsLock)
						{
							// Restore does not lower the case again, so the text stays capitalized
							// after deselection.
							text2.text = text2.text.ToUpperInvariant();
						}
						if (_font != null)
						{
							text2.font = _font;
						}
						if (_usePrefixAndSuffix)
						{
							if (_prefix != string.Empty)
							{
								text2.text = _prefix + text2.text;
							}
							if (_suffix != string.Empty)
							{
								text2.text += _suffix;
							}
						}
					}
				}
			}
			if (_selectedTMPs != null && _selectedTMPs.Length > 0)
			{
				TextMeshProUGUI[] selectedTMPs = _selectedTMPs;
				foreach (TextMeshProUGUI textMeshProUGUI in selectedTMPs)
				{
					// Components that carry a Mask are skipped, both when restoring and when
					// styling.
					if (!(textMeshProUGUI == null) && !textMeshProUGUI.GetComponent<Mask>())
					{
						textMeshProUGUI.color = _previousTMPColor;
						textMeshProUGUI.fontSize = _previousTMPFontSize;
						if (textMeshProUGUI.font != _previousTMPFont)
						{
							textMeshProUGUI.font = _previousTMPFont;
						}
						if (_prefix != string.Empty && textMeshProUGUI.text.StartsWith(_prefix))
						{
							textMeshProUGUI.text = textMeshProUGUI.text.Remove(0, _prefix.Length);
						}
						if (_suffix != string.Empty && textMeshProUGUI.text.EndsWith(_suffix))
						{
							textMeshProUGUI.text = textMeshProUGUI.text.Remove(textMeshProUGUI.text.Length - _suffix.Length);
						}
					}
				}
			}
			_selectedTMPs = menuObject.GetComponentsInChildren<TextMeshProUGUI>();
			if (_selectedTMPs != null && _selectedTMPs.Length > 0)
			{
				TextMeshProUGUI[] selectedTMPs = _selectedTMPs;
				foreach (TextMeshProUGUI textMeshProUGUI2 in selectedTMPs)
				{
					if (!(textMeshProUGUI2 == null) && !textMeshProUGUI2.GetComponent<Mask>())
					{
						_previousTMPColor = textMeshProUGUI2.color;
						_previousTMPFontSize = textMeshProUGUI2.fontSize;
						_previousTMPFont = textMeshProUGUI2.font;
						if (_fontSizeModifer != 1f)
						{
							// The int cast drops the fraction even though TMP sizes are floats,
							// e.g. 36 * 1.1 = 39.6 becomes 39.
							textMeshProUGUI2.fontSize = (int)(textMeshProUGUI2.fontSize * _fontSizeModifer);
						}
						textMeshProUGUI2.color = _fontColor;
						if (_capsLock)
						{
							textMeshProUGUI2.text = textMeshProUGUI2.text.ToUpperInvariant();
						}
						if (_TMP_Font != null)
						{
							textMeshProUGUI2.font = _TMP_Font;
						}
						if (_usePrefixAndSuffix)
						{
							if (_prefix != string.Empty)
							{
								textMeshProUGUI2.text = _prefix + textMeshProUGUI2.text;
							}
							if (_suffix != string.Empty)
							{
								textMeshProUGUI2.text += _suffix;
							}
						}
					}
				}
			}
		}
		if (changeImage)
		{
			if (_selectedImages != null && _selectedImages.Length > 0)
			{
				Image[] selectedImages = _selectedImages;
				foreach (Image image in selectedImages)
				{
					// Only visible images (alpha above 0) on objects that also have a Selectable
					// are recolored, and they take _fontColor.
					if (!(image == null) && image.color.a > 0f && (bool)image.GetComponent<Selectable>())
					{
						image.color = _previousImageColor;
					}
				}
			}
			_selectedImages = menuObject.GetComponentsInChildren<Image>();
			if (_selectedImages != null && _selectedImages.Length > 0)
			{
				Image[] selectedImages = _selectedImages;
				foreach (Image image2 in selectedImages)
				{
					if (!(image2 == null) && image2.color.a > 0f && (bool)image2.GetComponent<Selectable>())
					{
						_previousImageColor = image2.color;
						image2.color = _fontColor;
					}
				}
			}
		}
		_menuObject = menuObject;
		// When changeImage is false, the selector image is hidden right away instead of waiting
		// for Update.
		if (changeImage)
		{
			_canShowSelectorImage = true;
		}
		else
		{
			HideSelectorImage();
		}
		base.SelectMenuAction(menuObject);
	}

	protected override void Update()
	{
		base.Update();
		// Stops any running follow coroutine before starting a new one, so only one of them moves
		// the image.
		if (_canShowSelectorImage)
		{
			if (_showSelectorCoroutine != null)
			{
				StopCoroutine(_showSelectorCoroutine);
			}
			_showSelectorCoroutine = StartCoroutine(ShowSelectorImage());
			_canShowSelectorImage = false;
		}
	}

	private IEnumerator ShowSelectorImage()
	{
		// A short realtime wait, which still elapses while the time scale is zero, gives the new
		// entry's text time to get bounds.
		yield return new WaitForSecondsRealtime(0.01f);
		// A zero-size bounding box on the first TMP child means the text is not laid out yet, and
		// the image is not activated.
		if (_menuObject.GetComponentInChildren<TextMeshProUGUI>().bounds.size.x != 0f && _menuObject.GetComponentInChildren<TextMeshProUGUI>().bounds.size.y != 0f)
		{
			_selectorImage.gameObject.SetActive(value: true);
			// Runs until Update or HideSelectorImage stops it, tracking the entry's Y every frame
			// while keeping the image's own Z.
			while (true)
			{
				if (_changeXPositionOfSelector)
				{
					// X follows the entry's X, plus _selectorImageOffsetX when the offset is on.
					if (_addOffsetToPosition)
					{
						_selectorImage.gameObject.transform.position = new Vector3(_menuObject.transform.position.x + _selectorImageOffsetX, _menuObject.transform.position.y, _selectorImage.gameObject.transform.position.z);
					}
					else
					{
						_selectorImage.gameObject.transform.position = new Vector3(_menuObject.transform.position.x, _menuObject.transform.position.y, _selectorImage.gameObject.transform.position.z);
					}
				}
				else
				{
					// X stays at the value recorded in Start, so the image only moves vertically.
					_selectorImage.gameObject.transform.position = new Vector3(_originalSelectorPositionX, _menuObject.transform.position.y, _selectorImage.gameObject.transform.position.z);
				}
				if (_changeScaleOfImage)
				{
					_selectorImage.transform.localScale = new Vector3(_selectorImageScale.x, _selectorImageScale.y, 1f);
				}
				else
				{
					_selectorImage.transform.localScale = _originalSelectorScale;
				}
				yield return null;
			}
		}
		Invoke("ShowSelectorImage", 0.01f);
	}

	public void HideSelectorImage()
	{
		// Clearing the handle means a later Update will not try to stop a coroutine that has
		// already ended.
		if (_showSelectorCoroutine != null)
		{
			StopCoroutine(_showSelectorCoroutine);
			_showSelectorCoroutine = null;
		}
		_selectorImage.gameObject.SetActive(value: false);
	}
}
