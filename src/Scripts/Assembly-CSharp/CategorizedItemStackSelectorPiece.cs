/// <summary>
/// Categorized selector for item stacks that adds no members of its own.
/// </summary>
public class CategorizedItemStackSelectorPiece : CategorizedSelectorPiece<ItemStack>
{
}
