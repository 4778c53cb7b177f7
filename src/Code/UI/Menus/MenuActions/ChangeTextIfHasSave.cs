/*
 * Shows one of two localized texts depending on whether save slot 0, 1 or 2 holds a non-empty
 * save. The text is refreshed on start, on enable, and whenever the platform user state changes
 * while enabled.
 */
using TMPro;
using UnityEngine;

public class ChangeTextIfHasSave : MonoBehaviour
{
	public TextMeshProUGUI _text;

	[Header("STRINGS")]
	public LocalizedString _hasSaveText;

	public LocalizedString _noSaveText;

	private void Start()
	{
		ChangeText();
	}

	private void OnEnable()
	{
		PlatformManager.Instance.UserStateChanged += ChangeText;
		ChangeText();
	}

	private void OnDisable()
	{
		PlatformManager.Instance.UserStateChanged -= ChangeText;
	}

	private void ChangeText()
	{
		if (HasSave(0) || HasSave(1) || HasSave(2))
		{
			_text.text = _hasSaveText;
		}
		else
		{
			_text.text = _noSaveText;
		}
	}

	private bool HasSave(int saveIndex)
	{
		// A slot counts only if the user info says it exists and its save game is not empty.
		return SaveManager.GetInstance().GetUserInfoData.SaveGameExist(saveIndex) && !SaveManager.GetInstance().GetSaveGame(saveIndex).IsEmpty();
	}
}
