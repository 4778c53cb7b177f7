/*
 * Forwards a generic selectable's ObjectChanged to a parameterless inspector UnityEvent while
 * enabled. The reference is cast again on each enable, and in the editor OnValidate clears it if
 * it is the wrong type.
 */
using UnityEngine;
using UnityEngine.Events;

public class SelectableObjectPieceEvents<T> : MonoBehaviour
{
	public SelectablePiece _selectableObjectPiece;
	private SelectableObjectPiece<T> _castedPiece;
	public UnityEvent ObjectChanged;

	private void OnEnable()
	{
		_castedPiece = _selectableObjectPiece as SelectableObjectPiece<T>;
		_castedPiece.ObjectChanged += ObjectChangedCallback;
	}

	private void OnDisable()
	{
		// Skips unsubscribing when there is no cast piece.
		if (!(_castedPiece == null))
		{
			_castedPiece.ObjectChanged -= ObjectChangedCallback;
		}
	}

	private void ObjectChangedCallback(SelectableObjectPiece<T> piece, T oldObj, T newObj)
	{
		ObjectChanged?.Invoke();
	}

	private void OnValidate()
	{
		if (_selectableObjectPiece != null && !(_selectableObjectPiece is SelectableObjectPiece<T>))
		{
			_selectableObjectPiece = null;
			Debug.LogError("Selectable piece needs to be of type ObjectSelectablePiece<T>", gameObject);
		}
	}
}
