/// <summary>
/// Takes an item and its current price and returns the modified price as an int.
/// </summary>
public interface ITradePriceModifier
{
	int ModifyPrice(ItemData item, int currentValue);
}
