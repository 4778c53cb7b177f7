/*
 * Shows the name and parsed description of the item stack selected in a selector, refreshed on
 * each selection change while shown. An opened document flagged to change its texts shows its
 * opened title and description. The first ConditionItemInformation in the item's additional data
 * can then replace the name and the description, each with the first condition that evaluates
 * true.
 */
using UnityEngine;
using TMPro;

public class ItemDescriptionPiece : UIPiece
{
	public SelectorPiece _itemStackSelector;

	public TextMeshProUGUI _itemNameText;

	public TextMeshProUGUI _itemDescriptionText;

	public LocalizedString _noItemSelectedText;

	protected ObjectSelectorPiece<ItemStack> _castedItemStackSelector;

	protected override void Init()
	{
		base.Init();
		// The cast gives null for selectors of the wrong type. OnValidate guards against that in
		// the editor.
		_castedItemStackSelector = _itemStackSelector as ObjectSelectorPiece<ItemStack>;
	}

	protected override void OnShown()
	{
		base.OnShown();
		_castedItemStackSelector.SelectedObjectChanged += OnSelectionChanged;
		// Shows the current selection immediately instead of waiting for a change.
		UpdateDisplay(_castedItemStackSelector.selectedObject);
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		_castedItemStackSelector.SelectedObjectChanged -= OnSelectionChanged;
	}

	private void OnSelectionChanged()
	{
		UpdateDisplay(_castedItemStackSelector.selectedObject);
	}

	protected virtual void UpdateDisplay(ItemStack stack)
	{
		if (stack == null)
		{
			_itemNameText.text = _noItemSelectedText;
			_itemDescriptionText.text = "";
			return;
		}

		_itemNameText.text = stack.Item.displayName;
		_itemDescriptionText.text = GameUtil.CylevoTextParser.Parse(stack.Item.descriptionWithDescriptors);
		// The opened-document texts are applied before the conditional ones, so a matching
		// condition still replaces them.
		if(stack.Item is DocumentData)
		{
			DocumentData doc = stack.Item as DocumentData;
			if(GameUtil.DocumentManager.HasBeenOpened(doc) && doc._changeTextsWhenOpened)
			{
				SetDocumentTexts(doc);
			}
		}

		foreach (ScriptableObject item in stack.Item.AdditionalData)
		{
			if (item is ConditionItemInformation)
			{
				ConditionItemInformation conditionItemInfo = item as ConditionItemInformation;

				// The first true condition wins. Example: conditions [false, true, true] use the
				// second entry's string.
				foreach (ConditionalLocString conditional in conditionItemInfo._conditionalItemNames)
				{
					if (conditional.condition.Evaluate())
					{
						_itemNameText.text = conditional.locString;
						break;
					}
				}

				foreach (ConditionalLocString conditional in conditionItemInfo._conditionalItemDescriptions)
				{
					if (conditional.condition.Evaluate())
					{
						_itemDescriptionText.text = conditional.locString;
						// Returning here ends the whole method once a conditional description
						// applies.
						return;
					}
				}

				// Only the first ConditionItemInformation is consulted, even when no condition
				// matched.
				break;
			}
		}
	}

	public void SetDocumentTexts(DocumentData document)
    {
		_itemNameText.text = document._locDocumentOpenedTitle;
		// The description goes through the text parser, while the title is assigned as is.
		_itemDescriptionText.text = GameUtil.CylevoTextParser.Parse(document._locDocumentOpenedDescription);
    }

	protected override void OnValidate()
	{
		base.OnValidate();
		if (_itemStackSelector != null && _itemStackSelector as ObjectSelectorPiece<ItemStack> == null)
		{
			_itemStackSelector = null;
			UnityEngine.Debug.LogError("objectSelector must be of type ObjectSelectorPiece<ItemStack>");
		}
	}
}
