/*
 * Disables or hides one entry of a free-form selector menu together with its matching interaction
 * menu action, and checks again each time the selector piece is shown. The selector's selectables
 * and the response's menu items are used as parallel lists, so the entry's index in one picks its
 * action in the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisableMenuSelectable : MonoBehaviour
{
	public FreeFormSelectorPiece _selectorPiece;

	public SelectablePiece _pieceToToggle;

	public InteractionMenuResponse _interactionResponse;

	public bool _makeUnselectableWhenDisabled;

	public bool _useEventConditionForToggle;

	public List<EventCondition> _disableConditions;

	/// <summary>
	/// Kept while the piece is removed so it returns to the same slot.
	/// </summary>
	private int _pieceToToggleIndex;

	private InteractionMenuAction _menuAction;

	protected virtual void Awake()
	{
		_selectorPiece.PieceShown += UpdateButton;
		_pieceToToggleIndex = _selectorPiece._selectables.FindIndex((SelectablePiece p) => p == _pieceToToggle);
		_menuAction = _interactionResponse._menuItems[_pieceToToggleIndex];
	}

	protected virtual void OnDestroy()
	{
		_selectorPiece.PieceShown -= UpdateButton;
	}

	protected virtual bool ShouldDisable()
	{
		if (_useEventConditionForToggle)
		{
			return Evaluate();
		}
		return true;
	}

	/// <summary>
	/// True if any condition holds, stopping at the first true one; an empty list gives false.
	/// </summary>
	public bool Evaluate()
	{
		bool result = false;
		for (int i = 0; i < _disableConditions.Count && !result; i++)
		{
			result = _disableConditions[i].Evaluate();
		}
		return result;
	}

	public void UpdateButton()
	{
		if (!_makeUnselectableWhenDisabled)
		{
			_pieceToToggleIndex = _selectorPiece._selectables.FindIndex((SelectablePiece p) => p == _pieceToToggle);
			_menuAction = _interactionResponse._menuItems[_pieceToToggleIndex];
		}
		if (ShouldDisable())
		{
			_pieceToToggle.DisableSelectable();
			_menuAction.CanActivate = false;
			// Removes the piece and the action at the same index, then reselects the default entry
			// so the selection does not sit on a removed slot.
			if (_makeUnselectableWhenDisabled && _selectorPiece._selectables.Contains(_pieceToToggle))
			{
				_pieceToToggleIndex = _selectorPiece._selectables.FindIndex((SelectablePiece p) => p == _pieceToToggle);
				_selectorPiece._selectables.Remove(_pieceToToggle);
				_selectorPiece.Select(_selectorPiece._defaultIndex);
				_menuAction = _interactionResponse._menuItems[_pieceToToggleIndex];
				_interactionResponse._menuItems.RemoveAt(_pieceToToggleIndex);
			}
		}
		else
		{
			_pieceToToggle.EnableSelectable();
			_menuAction.CanActivate = true;
			if (_makeUnselectableWhenDisabled && !_selectorPiece._selectables.Contains(_pieceToToggle))
			{
				// Example: hiding B from [A,B,C] leaves [A,C] with index 1 kept; showing it
				// inserts at 1 again. If the list has shrunk to index 1 or fewer items, it is
				// appended instead.
				if (_pieceToToggleIndex >= _selectorPiece._selectables.Count)
				{
					_selectorPiece._selectables.Add(_pieceToToggle);
					_interactionResponse._menuItems.Add(_menuAction);
				}
				else
				{
					_selectorPiece._selectables.Insert(_pieceToToggleIndex, _pieceToToggle);
					_interactionResponse._menuItems.Insert(_pieceToToggleIndex, _menuAction);
				}
				_selectorPiece.Select(_selectorPiece._defaultIndex);
			}
		}
	}
}
