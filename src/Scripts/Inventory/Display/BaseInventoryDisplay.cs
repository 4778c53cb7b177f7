/// <summary>
/// Base inventory displays extend display, filling IntemStacks as the data type.
/// </summary>
public class BaseInventoryDisplay : BaseDisplay<ItemStack>
{
    /// <summary>
    /// The defaults do nothing, so displays need to override only what they use.
    /// </summary>
    public virtual void Initialize(params Inventory[] inventories)
    {
        
    }

    public virtual void SwapInventory(int index, Inventory newInventory)
    {
        
    }
}
