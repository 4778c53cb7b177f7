/// <summary>
/// Read-only pairing of an item with a quantity.
/// </summary>
public interface IItemStack
{
	ItemData Item { get; }

	int Quantity { get; }
}
