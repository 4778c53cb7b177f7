/*
 * Lights a notification graphic on each category tab of a categorized selector when any object in
 * that category passes the subclass's ShouldNotif test. The selector is initialized and cast in
 * Init. While shown, the manager rebuilds its category-to-marker map whenever the selector's items
 * change. It re-checks every marker whenever new item data is seen. Both subscriptions are removed
 * on hide.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CategoryNotificationsManager<T> : UIPiece where T : ICategorizable
{
    public SelectorPiece categorizedSelectorPiece;

    private Dictionary<Category, CategoryNotificationPiece> notifications = new Dictionary<Category, CategoryNotificationPiece>();
    private CategorizedSelectorPiece<T> castedSelector;

    protected abstract bool ShouldNotif(T item);

    protected override void Init()
    {
        base.Init();

        // The selector must finish initializing before it is cast and used here.
        categorizedSelectorPiece.EnsureInitialized();
        castedSelector = categorizedSelectorPiece as CategorizedSelectorPiece<T>;
    }

    protected override void OnShown()
    {
        base.OnShown();

        castedSelector.ItemsChanged += RefreshAllNotificationsAndCollect;
        GameUtil.SeenObjectsManager.NewItemDataSeen += OnNewItemDataSeen;

        RefreshAllNotificationsAndCollect();
    }

    protected override void OnHidden()
    {
        base.OnHidden();

        castedSelector.ItemsChanged -= RefreshAllNotificationsAndCollect;
        GameUtil.SeenObjectsManager.NewItemDataSeen -= OnNewItemDataSeen;
    }

    private void CollectNotificationComponents()
    {
        // Tab pieces may have changed along with the items, so the map is rebuilt rather than
        // patched.
        notifications.Clear();
        foreach (SelectableObjectPiece<Category> piece in castedSelector.GetComponentsInChildren<SelectableObjectPiece<Category>>())
        {
            var notif = piece.GetComponentInChildren<CategoryNotificationPiece>();
            if (notif != null)
            {
                // If two pieces share a category, the later one found replaces the earlier one.
                notifications[piece.target] = notif;
            }
        }
    }

    private void RefreshAllNotificationsAndCollect()
    {
        CollectNotificationComponents();
        RefreshNotifications();
    }

    private void OnNewItemDataSeen(ItemData item)
    {
        RefreshNotifications();
    }

    private void RefreshNotifications()
    {
        if (castedSelector == null) { return; }

        foreach (var pair in notifications)
        {
            // Each marker starts off and turns on at the first qualifying item. Example: items
            // [null, seen, unseen] skips the null, rejects the seen item and lights on the unseen
            // one.
            pair.Value.graphic.SetActive(false);
            var items = castedSelector.GetObjectsForCategory(pair.Key);

            if (items == null) { continue; }

            foreach (T item in items)
            {
                if (item == null) { continue; }
                if (ShouldNotif(item))
                {
                    pair.Value.graphic.SetActive(true);
                    break;
                }
            }
        }
    }

    private void OnValidate()
    {
        // Editor guard: clears a reference that is not a CategorizedSelectorPiece of this item
        // type and logs an error.
        if (categorizedSelectorPiece != null && categorizedSelectorPiece as CategorizedSelectorPiece<T> == null)
        {
            categorizedSelectorPiece = null;
            UnityEngine.Debug.LogError("categorizedSelectorPiece must be of type CategorizedSelectorPiece<T>");
        }
    }
}
