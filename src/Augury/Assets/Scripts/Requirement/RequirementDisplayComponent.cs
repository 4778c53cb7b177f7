/*
 * Shows one item requirement as a name, an icon and a quantity label. It fires _conditionsMet or
 * _conditionsNotMet depending on whether the current quantity reaches the required one.
 * SetUnknownDisplay shows a placeholder sprite and "???" and fires the not-met event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RequirementDisplayComponent : DisplayComponent {
	public UnityEvent _conditionsMet;

	public UnityEvent _conditionsNotMet;

	public Color _notMetTextColor;

	public Sprite _unkownSprite;

	public TextMeshProUGUI _quantity;

	public TextMeshProUGUI _name;

	public Image _icon;

	public bool _showCurrentItemQuantity = true;

	/// <summary>
	/// Hex RGB of _notMetTextColor, computed once on the first SetDisplay; later changes to the
	/// color are not picked up.
	/// </summary>
	private string _notMetRGB = "";

	public void SetDisplay(ItemData item, int currentQuantity, int requiredQuantity) {
		if (string.IsNullOrEmpty(this._notMetRGB)) {
			this._notMetRGB = ColorUtility.ToHtmlStringRGB(this._notMetTextColor);
		}
		if (currentQuantity >= requiredQuantity) {
			this._conditionsMet.Invoke();
			if (this._showCurrentItemQuantity) {
				this._quantity.text = string.Concat(new object[] { currentQuantity, "/", requiredQuantity });
			}
			else {
				this._quantity.text = requiredQuantity.ToString();
			}
		}
		else {
			this._conditionsNotMet.Invoke();
			if (this._showCurrentItemQuantity) {
				// Only the current count is colored, using TextMeshPro's <#RRGGBB> tag. For
				// example, 2 of 5 becomes "<#RRGGBB>2</color>/5".
				this._quantity.text = string.Concat(new object[] { "<#", this._notMetRGB, ">", currentQuantity, "</color>/", requiredQuantity });
			}
			else {
				this._quantity.text = requiredQuantity.ToString();
			}
		}
		this._name.text = item.displayName;
		this._icon.sprite = item.sprite;
		// Copies the quantity label's base color to the name; the rich-text tag colors only the
		// number, not this property.
		this._name.color = this._quantity.color;
	}

	public void SetUnknownDisplay() {
		this._quantity.text = "";
		this._icon.sprite = this._unkownSprite;
		this._name.text = "???";
		this._conditionsNotMet.Invoke();
	}

}
