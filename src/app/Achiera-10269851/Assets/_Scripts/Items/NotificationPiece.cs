/*
 * Toggles a "new" marker on an item slot while the slot's item has not been seen, and marks items
 * as seen. While shown, it listens to the slot's object and state events and to the global
 * document-opened and item-seen events; OnHidden hides the marker and unsubscribes. A non-document
 * item counts as seen as soon as its slot is hovered. A document counts as seen only once it has
 * been opened, whether through hover after opening or through the DocumentOpened event.
 */
using UnityEngine;

public class NotificationPiece : UIPiece
{
    public ItemStackSelectablePiece _itemStackSelectable;
    public GameObject _graphic;

    protected override void OnShown()
    {
        _itemStackSelectable.ObjectChanged   += OnItemChanged;
        _itemStackSelectable.StateChanged    += OnStateChanged;
        _itemStackSelectable.StateInit       += OnStateInit;
        GameUtil.DocumentManager.DocumentOpened += OnDocumentOpened;
        GameUtil.SeenObjectsManager.NewItemDataSeen += ItemDataSeenCallback;

        // Sets the marker for the current item at once, since the subscriptions above only react
        // to later changes.
        if(_itemStackSelectable.target != null)
            UpdateNotification(_itemStackSelectable.target.Item);
    }

    protected override void OnHidden()
    {
        _graphic.SetActive(false);

        _itemStackSelectable.ObjectChanged   -= OnItemChanged;
        GameUtil.SeenObjectsManager.NewItemDataSeen -= ItemDataSeenCallback;
        _itemStackSelectable.StateChanged    -= OnStateChanged;
        _itemStackSelectable.StateInit       -= OnStateInit;
        GameUtil.DocumentManager.DocumentOpened -= OnDocumentOpened;
    }

    private void OnStateChanged(SelectablePiece.SelectionState oldState, SelectablePiece.SelectionState newState)
    {
        // Empty slots have nothing to mark.
        if (_itemStackSelectable.target == null || _itemStackSelectable.target.Item == null)
            return;

        if(newState == SelectablePiece.SelectionState.Hovered)
        {
            DocumentData item = _itemStackSelectable.target.Item as DocumentData;

            // A cast to DocumentData gives null for other items, so plain items are marked on
            // hover and unopened documents are not.
            if (item == null || GameUtil.DocumentManager.HasBeenOpened(item))
            {
                GameUtil.SeenObjectsManager.MarkItemAsSeen(_itemStackSelectable.target.Item);
            }
        }
    }

    /// <summary>
    /// Subscribed and unsubscribed with the others, but it does nothing.
    /// </summary>
    private void OnStateInit(SelectablePiece.SelectionState oldState, SelectablePiece.SelectionState newState)
    {
    }

    private void OnItemChanged(SelectableObjectPiece<ItemStack> selector, ItemStack old, ItemStack newItem)
    {
        if (newItem == null || newItem.Item == null)
            return;

        // Covers a new item arriving in a slot that is already hovered, where no state change will
        // fire.
        if (_itemStackSelectable.state == SelectablePiece.SelectionState.Hovered)
        {
            DocumentData item = _itemStackSelectable.target.Item as DocumentData;
            if (item == null || GameUtil.DocumentManager.HasBeenOpened(item))
            {
                GameUtil.SeenObjectsManager.MarkItemAsSeen(_itemStackSelectable.target.Item);
            }
        }
        
        UpdateNotification(newItem.Item);
    }

    private void OnDocumentOpened(DocumentData documentData)
    {
        // Marks any opened document, not only this slot's item; ItemDataSeenCallback filters by
        // item.
        GameUtil.SeenObjectsManager.MarkItemAsSeen(documentData);
    }

    private void UpdateNotification(ItemData item)
    {
        // The marker is active exactly while the item is not seen.
        _graphic.SetActive(!(GameUtil.SeenObjectsManager.IsItemSeen(item)));
    }

    private void ItemDataSeenCallback(ItemData data)
    {
        if(_itemStackSelectable.target == null)
        {
            return;
        }

        // Compared by reference, so only a seen event for this slot's own item refreshes its
        // marker.
        if(data == _itemStackSelectable.target.Item)
        {
            UpdateNotification(data);
        }
    }
}
