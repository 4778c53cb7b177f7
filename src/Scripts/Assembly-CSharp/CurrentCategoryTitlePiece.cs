/*
 * Shows the localized name of the category selected in a category selector, or an empty title when
 * nothing is selected. It follows selection changes while shown.
 */
using TMPro;

public class CurrentCategoryTitlePiece : UIPiece
{
	public SelectorPiece _categorySelectorPiece;

	public TextMeshProUGUI _TitleText;

	private ObjectSelectorPiece<Category> _castedSelector;

	protected override void Init()
	{
		base.Init();
		_castedSelector = _categorySelectorPiece as ObjectSelectorPiece<Category>;
		// The cast must succeed before EnsureInitialized is called. OnValidate rejects references
		// of the wrong type.
		_castedSelector.EnsureInitialized();
	}

	protected override void OnShown()
	{
		base.OnShown();
		// The text is set before subscribing so the title is correct as soon as the piece is
		// shown.
		SetText();
		_castedSelector.SelectedObjectChanged += CategoryChangedCallback;
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		_castedSelector.SelectedObjectChanged -= CategoryChangedCallback;
	}

	private void CategoryChangedCallback()
	{
		SetText();
	}

	private void SetText()
	{
		if (_castedSelector.selectedObject != null)
		{
			_TitleText.text = _castedSelector.selectedObject.displayNameLOC;
		}
		else
		{
			_TitleText.text = "";
		}
	}

	protected override void OnValidate()
	{
		base.OnValidate();
		if (_categorySelectorPiece != null && _categorySelectorPiece as ObjectSelectorPiece<Category> == null)
		{
			_categorySelectorPiece = null;
			UnityEngine.Debug.LogError("_categorySelectorPiece must be of type ObjectSelectorPiece<Category>", base.gameObject);
		}
	}
}
