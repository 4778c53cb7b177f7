/*
 * Draws one inventory slot for an ItemStack: icon, optional "undiscovered" icon, quantity,
 * "quantity/max" text and the item name. OnObjectChanged runs when the slot's target changes. It
 * unhooks the old stack's QuantityChanged event and refreshes the texts that stay visible. It then
 * either fills the slot from the new stack and subscribes to its quantity changes, or blanks the
 * slot. Documents that have already been opened show their open-document sprite in place of the
 * item sprite, and the name can come from the first condition that passes in the item's
 * conditional names.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ItemStackSelectablePiece : SelectableObjectPiece<ItemStack>
{
    public Image        displayImage;
    public Image        undiscoveredDisplayImage;
    public TextMeshProUGUI quantityText;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI maxQuantityText;

    protected override void OnObjectChanged(ItemStack oldStack, ItemStack newStack)
    {
        if (oldStack != null)
        {
            // Unhooked first so a stack that is no longer shown cannot keep rewriting this slot's
            // texts.
            oldStack.QuantityChanged -= QuantityChangedCallback;

            //only reset these elements visuals which will still be visible to the player
            //elements like sprites are only reset when becoming null in the if below
            if (quantityText != null)
                quantityText.text = oldStack.Quantity.ToString();

            if(maxQuantityText != null && oldStack._maxQuantity > 0)
                maxQuantityText.text = oldStack.Quantity.ToString() + "/" + oldStack._maxQuantity.ToString();
        }

        if(newStack != null)
        {
            // Fills the sprites, visibility, quantity texts and name from target before any event
            // is attached.
            SetAsItemStack(target);
            // The amount argument is ignored by the callback, so 0 just forces an immediate
            // refresh from target.
            QuantityChangedCallback(0);
            newStack.QuantityChanged += QuantityChangedCallback;

            // Opened documents swap to their open sprite; unopened ones keep the item sprite set
            // above.
            if(newStack.Item is DocumentData)
            {
                DocumentData document = newStack.Item as DocumentData;

                if (GameUtil.DocumentManager.HasBeenOpened(document))
                {
                    displayImage.sprite = document._openDocumentSprite;
                }
            }

            SetItemNameText(newStack);
        }
        else
        {
            // A null target hides the image and texts instead of leaving the previous item's
            // visuals behind.
            SetAsEmpty();
        }
    }

    /// <summary>
    /// Reads the current quantity from target rather than using the changed amount, so the text
    /// always shows the absolute value.
    /// </summary>
    private void QuantityChangedCallback(int amount)
    {
        if (quantityText != null)
            quantityText.text = target.Quantity.ToString();

        // The "current/max" form appears only for stacks with a positive max, e.g. 3 of 10 shows
        // "3/10"; a max of 0 leaves the text untouched.
        if (maxQuantityText != null && target._maxQuantity > 0)
            maxQuantityText.text = target.Quantity.ToString() + "/" + target._maxQuantity.ToString();
    }

    /// <summary>
    /// Sprites are nulled and alpha set to 0, so an empty slot draws nothing even if the Image
    /// stays enabled.
    /// </summary>
    public void SetAsEmpty()
    {
        displayImage.sprite = null;

        if(undiscoveredDisplayImage != null)
            undiscoveredDisplayImage.sprite = null;
        
        MakeImageInvisible();

        if (quantityText != null)
            quantityText.text = "";

        if (itemNameText)
            itemNameText.enabled = false;
    }

    /// <summary>
    /// Safe to call directly with any non-null stack; optional texts and the undiscovered image are
    /// skipped when unassigned.
    /// </summary>
    public void SetAsItemStack(ItemStack stack)
    {
        displayImage.sprite = stack.Item.sprite;

        if (undiscoveredDisplayImage != null)
            undiscoveredDisplayImage.sprite = stack.Item.sprite;

        if (stack.Item is DocumentData)
        {
            DocumentData document = stack.Item as DocumentData;

            if (GameUtil.DocumentManager.HasBeenOpened(document))
            {
                displayImage.sprite = document._openDocumentSprite;
            }
        }

        MakeImageVisible();

        if (quantityText != null)
            quantityText.text = stack.Quantity.ToString();

        if (maxQuantityText != null && stack._maxQuantity > 0)
            maxQuantityText.text = stack.Quantity.ToString() + "/" + stack._maxQuantity.ToString();

        SetItemNameText(stack);
    }

    /// <summary>
    /// Searches only the first ConditionItemInformation in AdditionalData; the outer break stops
    /// there even when none of its conditions pass. Within it, the first entry whose condition
    /// evaluates true supplies the name, and otherwise displayName is used.
    /// </summary>
    private void SetItemNameText(ItemStack stack)
    {
        if (itemNameText)
        {
            bool foundName = false;
            foreach (ScriptableObject data in stack.Item.AdditionalData)
            {
                if (data is ConditionItemInformation)
                {
                    foreach (ConditionalLocString l in (data as ConditionItemInformation)._conditionalItemNames)
                    {
                        if (l.condition.Evaluate())
                        {
                            itemNameText.text = l.locString;
                            foundName = true;
                            break;
                        }
                    }
                    break;
                }
            }

            if (!foundName)
            {
                itemNameText.text = stack.Item.displayName;
            }

            itemNameText.enabled = true;
        }
    }

    /// <summary>
    /// Only alpha is changed, so the tint colour survives a later MakeImageVisible.
    /// </summary>
    private void MakeImageInvisible()
    {
        Color clearColor = displayImage.color;
        clearColor.a = 0f;
        displayImage.color = clearColor;

        if (undiscoveredDisplayImage != null)
        {
            Color clearDiscoveredColor = undiscoveredDisplayImage.color;
            clearDiscoveredColor.a = 0f;
            undiscoveredDisplayImage.color = clearDiscoveredColor;
        }
    }

    private void MakeImageVisible()
    {
        // Restores alpha while keeping the Image's existing RGB tint.
        Color newColor = displayImage.color;
        newColor.a = 255f;
        displayImage.color = newColor;

        if (undiscoveredDisplayImage != null)
        {
            Color newDiscoveredColor = undiscoveredDisplayImage.color;
            newDiscoveredColor.a = 255f;
            undiscoveredDisplayImage.color = newDiscoveredColor;
        }
    }
}
