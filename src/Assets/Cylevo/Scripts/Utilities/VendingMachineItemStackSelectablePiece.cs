/*
 * A selectable slot that shows one VendingMachineItemStack as three images that all use the item's
 * sprite. The item's quest status decides which overlay is visible: the undiscovered image below
 * DISCOVERED, no overlay when ACTIVE, and the sold-out indicator and image at COMPLETE or above.
 * Assigning null clears all three sprites and sets the main and undiscovered images' alpha to
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class VendingMachineItemStackSelectablePiece : SelectableObjectPiece<VendingMachineItemStack>
{
    public Image displayImage;
    public GameObject soldOutIndicator;
    public Image soldOutDisplayImage;

    public Image undiscoveredDisplayImage;

    /// <summary>
    /// The base class calls this when the slot's object changes. Null routes to SetAsEmpty.
    /// </summary>
    protected override void OnObjectChanged(VendingMachineItemStack oldStack, VendingMachineItemStack newStack)
    {
        if (newStack != null)
        {
            SetVendingMachineItem(newStack);
        }
        else
        {
            SetAsEmpty();
        }
    }

    public void SetAsEmpty()
    {
        displayImage.sprite = null;
        undiscoveredDisplayImage.sprite = null;
        soldOutDisplayImage.sprite = null;
        MakeImageInvisible();
    }

    public void SetVendingMachineItem(VendingMachineItemStack vendingMachineItem)
    {
        displayImage.sprite = vendingMachineItem.itemStack.Item.sprite;
        undiscoveredDisplayImage.sprite = vendingMachineItem.itemStack.Item.sprite;
        soldOutDisplayImage.sprite = vendingMachineItem.itemStack.Item.sprite;
        // A status that is at least DISCOVERED, is not ACTIVE and is below COMPLETE matches no
        // branch here, so the overlays keep whatever active states they had before.
        if (vendingMachineItem.quest.questStatus < QuestStatus.DISCOVERED)
        {
            soldOutIndicator.SetActive(false);
            soldOutDisplayImage.gameObject.SetActive(false);
            undiscoveredDisplayImage.gameObject.SetActive(true);
        }
        else if (vendingMachineItem.quest.questStatus == QuestStatus.ACTIVE)
        {
            soldOutIndicator.SetActive(false);
            soldOutDisplayImage.gameObject.SetActive(false);
            undiscoveredDisplayImage.gameObject.SetActive(false);
        }
        else if (vendingMachineItem.quest.questStatus >= QuestStatus.COMPLETE)
        {
            soldOutIndicator.SetActive(true);
            soldOutDisplayImage.gameObject.SetActive(true);
            undiscoveredDisplayImage.gameObject.SetActive(false);
        }

        MakeImageVisible();
    }

    /// <summary>
    /// The sold-out image's alpha is never changed here; it is shown or hidden only through its
    /// GameObject's active state.
    /// </summary>
    private void MakeImageInvisible()
    {
        Color dispColor = displayImage.color;
        dispColor.a = 0;
        displayImage.color = dispColor;

        if (undiscoveredDisplayImage != null)
        {
            Color undispColor = undiscoveredDisplayImage.color;
            undispColor.a = 0;
            undiscoveredDisplayImage.color = undispColor;
        }
    }

    private void MakeImageVisible()
    {
        Color dispColor = displayImage.color;
        dispColor.a = 255;
        displayImage.color = dispColor;

        if (undiscoveredDisplayImage != null)
        {
            Color undispColor = undiscoveredDisplayImage.color;
            undispColor.a = 255;
            undiscoveredDisplayImage.color = undispColor;
        }
    }
}
