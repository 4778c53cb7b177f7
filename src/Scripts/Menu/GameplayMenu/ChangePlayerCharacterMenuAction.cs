/*
 * Menu option that chooses which of two characters a player controls, kept opposite to a second
 * instance for the other player. OnEnable derives the current character from the two
 * PlayerControllers' player ids. Each cycle swaps the character here and gives the other instance
 * the previous one, and AssignCharacterToPlayerId writes the choice back into the controllers.
 * Cycling alone never changes the controllers.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChangePlayerCharacterMenuAction : BaseMenuAction
{
	[Serializable]
	public class CharacterString
	{
		public CharacterPlayed character;

		public LocalizedString characterString;

		public CharacterString(CharacterPlayed character)
		{
			this.character = character;
		}
	}

	public int _playerId;

	public TextMeshProUGUI _uiText;

	public List<CharacterString> _characterStrings = new List<CharacterString>()
	{
		new CharacterString(CharacterPlayed.STELLA),
		new CharacterString(CharacterPlayed.DAFFODIL)
	};

	public ActionDelegate<Action> CharacterChanged = new ActionDelegate<Action>();

	private CharacterPlayed _currentCharacter;

	public ChangePlayerCharacterMenuAction _otherPlayerSettings;

	private PlayerController _catController;

	private PlayerController _stellaController;

	public CharacterPlayed CurrentCharacter
	{
		get
		{
			return _currentCharacter;
		}
		set
		{
			_currentCharacter = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_catController = GameUtil.CatObject.GetComponentInChildren<PlayerController>();
		_stellaController = GameUtil.PlayerObject.GetComponentInChildren<PlayerController>();
	}

	private void OnEnable()
	{
		CharacterPlayed characterPlayed = SaveManager.GetInstance().GetSaveOptions.characterPlayed;
		_currentCharacter = GetCharacterAssignedToPlayerId(_playerId);
		// Only player 0 is compared with the saved character, and a mismatch is logged, not
		// corrected.
		if (_playerId == 0 && _currentCharacter != characterPlayed)
		{
			Debug.Log("Saved character is different to assigned character");
		}
		UpdateText();
	}

	/// <summary>
	/// Returns STELLA only when the Stella controller has this id and the cat controller does not;
	/// if both or neither have it, the result is DAFFODIL.
	/// </summary>
	private CharacterPlayed GetCharacterAssignedToPlayerId(int id)
	{
		if (_stellaController._playerId == id && _catController._playerId != id)
		{
			return CharacterPlayed.STELLA;
		}
		return CharacterPlayed.DAFFODIL;
	}

	public override void Activate()
	{
		CycleRight();
	}

	public override void CycleRight()
	{
		ChangeCharacter();
		base.CycleRight();
	}

	public override void CycleLeft()
	{
		ChangeCharacter();
		base.CycleLeft();
	}

	private void ChangeCharacter()
	{
		CharacterPlayed characterPlayed;

		if (_currentCharacter == CharacterPlayed.STELLA)
		{
			characterPlayed = CharacterPlayed.STELLA;
			_currentCharacter = CharacterPlayed.DAFFODIL;
		}
		else
		{
			characterPlayed = CharacterPlayed.DAFFODIL;
			_currentCharacter = CharacterPlayed.STELLA;
		}

		// The other instance receives this instance's previous character. Example: this one is
		// STELLA, so it becomes DAFFODIL and the other becomes STELLA. The other instance's text
		// is redrawn directly, so its own CharacterChanged is not raised.
		if (_otherPlayerSettings != null)
		{
			_otherPlayerSettings.CurrentCharacter = characterPlayed;
			_otherPlayerSettings.UpdateText();
		}

		ActionDelegateOverride.Invoke(CharacterChanged);
		UpdateText();
	}

	public void AssignCharacterToPlayerId()
	{
		if (_currentCharacter == CharacterPlayed.STELLA)
		{
			_stellaController._playerId = _playerId;
			// The other character goes to the remaining id: player 0 gives it 1, and any other id
			// gives it 0. Example: player 1 choosing STELLA sets Stella to 1 and the cat to 0.
			_catController._playerId = ((_playerId == 0) ? 1 : 0);
		}
		else if (_currentCharacter == CharacterPlayed.DAFFODIL)
		{
			_catController._playerId = _playerId;
			_stellaController._playerId = ((_playerId == 0) ? 1 : 0);
		}
		Debug.Log("Stella played by player " + _stellaController._playerId + " // Cat played by player " + _catController._playerId);
	}

	public void UpdateText()
	{
		_uiText.text = GetCharacterString(_currentCharacter);
	}

	public string GetCharacterString(CharacterPlayed character)
	{
		CharacterString characterString = _characterStrings.Find((CharacterString p) => p.character == character);
		if (characterString != null)
		{
			return (string)characterString.characterString;
		}
		return string.Empty;
	}
}
