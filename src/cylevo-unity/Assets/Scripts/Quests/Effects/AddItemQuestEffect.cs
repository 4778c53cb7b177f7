/// <summary>
/// Applying it adds each item data from _item to the main inventory. For each item it can also fire
/// an ITEM_PICKED_UP event with count 1 and log a collect message.
/// </summary>
public class AddItemQuestEffect : ActiveQuestEffect
{
    public ItemCreator _item;
    public bool _fireEvent = true;
    public bool _showInLog = true;
    public override void ApplyEffect()
    {
        foreach (ItemData data in _item.GetItemDatas())
        {
            GameUtil.MainInventory.AddItem(data);

            if (_fireEvent)
                GameUtil.EventManager.FireEvent(GameEventType.ITEM_PICKED_UP, new CraftItemsGameEventParams(GameUtil.PlayerCharacter, data, 1));
            if (_showInLog)
                GameUtil.ActivityLog.SendItemCollectMessage(data);
        }
    }
}
