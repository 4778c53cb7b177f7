// Free-form menu of an interaction, knowing which spirit it belongs to.
public class CylevoMenuSelectorPiece : FreeFormSelectorPiece
{
    public SpiritType spirit { get; set; }
}
