/*
 * Two serializable settings groups for a categorized selector. One holds options for resetting the
 * selection, showing empty categories, category lists and a fallback category; the other holds
 * selector and raycaster references.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

[System.Serializable]
public class CategorizedSelectorPieceParameters
{
	public bool resetSelectionOnShow;
	public bool showEmptyCategories;
	public List<Category> categories = new List<Category>();
	public List<Category> categoriesToInverseItemsOrder = new List<Category>();
	public Category fallbackCategory;
}

[System.Serializable]
public class CategorizedSelectorPieceComponents
{
	public SelectorPiece objectSelector;
	public SelectorPiece categorySelector;
	public BaseRaycaster mouseRaycaster;
}
