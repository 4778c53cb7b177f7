/*
 * Abstract focusable selector that tracks the selected piece. The protected setter raises
 * SelectedPieceChanged only when the reference changes, and subclasses define ResetSelection.
 */
using System;
using UnityEngine;

public abstract class SelectorPiece : UIFocusPiece
{
	public enum MouseBehaviour
	{
		SelectOnHover,
		SelectOnClick,
		DoNotReact
	}

	private SelectablePiece _selectedPiece;
	public SelectablePiece selectedPiece
	{
		get
		{
			return _selectedPiece;
		}
		protected set
		{
			if (value != _selectedPiece)
			{
				_selectedPiece = value;
				SelectedPieceChanged.Invoke();
			}
		}
	}

	public ActionDelegate<Action> SelectedPieceChanged = new ActionDelegate<Action>();
	public abstract void ResetSelection();
}
