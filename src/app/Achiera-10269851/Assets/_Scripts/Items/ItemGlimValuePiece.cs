/*
 * Shows the price of the item stack selected in a linked selector and keeps it current while the
 * piece is visible. The selector is cast once in Init, and the piece listens to its selection
 * event only between OnShown and OnHidden. UpdateDisplay reads the selected stack, takes the
 * item's glimValue, can halve it as a sale price, and then passes it through each registered
 * ITradePriceModifier. Adding, removing or clearing a modifier redraws the text straight away.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ItemGlimValuePiece : UIPiece
{
    public SelectorPiece   _itemStackSelector;
    public TextMeshProUGUI _itemGlimText;
    public bool            _useSalePrice = false;

    private ObjectSelectorPiece<ItemStack> _castedItemStackSelector;

    /// <summary>
    /// Applied in insertion order, so each modifier receives the price left by the ones before it.
    /// </summary>
    private List<ITradePriceModifier> _priceModifiers = new List<ITradePriceModifier>();
    private int                       _basePrice      = 0;

    public void AddPriceModifer(ITradePriceModifier modifier)
    {
        _priceModifiers.Add(modifier);
        UpdateDisplay();
    }

    public void RemovePriceModifier(ITradePriceModifier modifier)
    {
        _priceModifiers.Remove(modifier);
        UpdateDisplay();
    }

    public void ClearPriceModifiers()
    {
        _priceModifiers.Clear();
        UpdateDisplay();
    }

    protected override void Init()
    {
        base.Init();

        // OnValidate keeps the field limited to ObjectSelectorPiece<ItemStack>, so this cast only
        // yields null when the field is empty; UpdateDisplay returns early in that case.
        _castedItemStackSelector = _itemStackSelector as ObjectSelectorPiece<ItemStack>;
    }

    protected override void OnShown()
    {
        base.OnShown();

        // Subscribed only while shown; OnHidden removes the same handler so the count stays
        // balanced.
        _castedItemStackSelector.SelectedObjectChanged += OnSelectionChanged;

        UpdateDisplay();
    }

    protected override void OnHidden()
    {
        base.OnHidden();

        _castedItemStackSelector.SelectedObjectChanged -= OnSelectionChanged;
    }

    private void OnSelectionChanged()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        if (_castedItemStackSelector == null)
            return;

        ItemStack stack = _castedItemStackSelector.selectedObject;

        // With nothing selected, the text is blanked rather than left showing the previous price.
        if (stack == null)
        {
            _itemGlimText.text = "";
            return;
        }

        _basePrice = stack.Item.glimValue;

        _itemGlimText.text = GetModifiedPrice(stack).ToString();
    }

    private int GetModifiedPrice(ItemStack stack)
    {
        int price = _basePrice;

        // The sale price is half the base, truncated toward zero by the int cast: a glimValue of 7
        // gives 3.
        if(_useSalePrice)
            price = (int)(price * 0.5f);
        
        foreach (ITradePriceModifier modifier in _priceModifiers)
        {
            // Modifiers chain: with a sale base of 50, one modifier returning price+10 and a later
            // one returning price*2 gives 120.
            price = modifier.ModifyPrice(stack.Item, price);
        }

        return price;
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        // An assigned selector of the wrong type is cleared and reported, so the cast in Init
        // never sees it.
        if(_itemStackSelector != null)
        {
            if(!(_itemStackSelector is ObjectSelectorPiece<ItemStack>))
            {
                _itemStackSelector = null;
                Debug.LogError("objectSelector must be of type ObjectSelectorPiece<ItemStack>");
            }
        }
    }
}
