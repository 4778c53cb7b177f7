/*
 * Mirrors a selector's selected object into a selectable piece. While shown it listens to
 * SelectedObjectChanged and pushes the selection with SetObject, once right away on show so both
 * start in sync. Init casts the serialized base references to their generic types and initializes
 * both. In the editor, OnValidate clears references of the wrong type.
 */
using UnityEngine;

public class ObjectSelectorSelectableBinding<T> : UIPiece
{
	public SelectorPiece _selector;
	public SelectablePiece _selectable;
	private ObjectSelectorPiece<T> _castedSelector;
	private SelectableObjectPiece<T> _castedSelectable;

	protected override void Init()
	{
		base.Init();
		_castedSelector = _selector as ObjectSelectorPiece<T>;
		_castedSelectable = _selectable as SelectableObjectPiece<T>;
		_castedSelector.EnsureInitialized();
		_castedSelectable.EnsureInitialized();
	}

	protected override void OnShown()
	{
		base.OnShown();
		_castedSelector.SelectedObjectChanged += SelectionChanged;
		_castedSelectable.SetObject(_castedSelector.selectedObject);
	}

	private void SelectionChanged()
	{
		_castedSelectable.SetObject(_castedSelector.selectedObject);
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		_castedSelector.SelectedObjectChanged -= SelectionChanged;
	}

	protected override void OnValidate()
	{
		if (GameUtil.ShouldCancelOnValidate(this, gameObject))
		{
			return;
		}
		base.OnValidate();
		if (_selector != null)
		{
			if (!(_selector is ObjectSelectorPiece<T>))
			{
				_selector = null;
				Debug.LogError("Selector must be Object Selector of type T", gameObject);
			}
		}
		if (_selectable != null && !(_selectable is SelectableObjectPiece<T>))
		{
			_selectable = null;
			Debug.LogError("Selectable must be Selectable Object of type T", gameObject);
		}
	}
}
