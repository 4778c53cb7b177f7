/// <summary>
/// Category notifications that flag items whose item data has not been seen yet.
/// </summary>
public class CategoryItemDataNotificationsManager : CategoryNotificationsManager<ItemStack>
{
    protected override bool ShouldNotif(ItemStack item)
    {
        return (!GameUtil.SeenObjectsManager.IsItemSeen(item.Item));
    }
}
