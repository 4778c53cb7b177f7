/*
 * Adds Image references for a building category's enabled, selected and notification looks.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingCategoryDisplayComponent : DisplayComponent
{
	public Image _enabledSprite, _selectedSprite, _notification;
}
