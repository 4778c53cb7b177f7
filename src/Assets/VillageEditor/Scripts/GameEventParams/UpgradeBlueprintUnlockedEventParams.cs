/// <summary>
/// Event payload carrying one BoatStructureDecorationKnowledge reference given at construction
/// time.
/// </summary>
public class UpgradeBlueprintUnlockedEventParams : IGameEventParams
{
    public BoatStructureDecorationKnowledge data;

    public UpgradeBlueprintUnlockedEventParams(BoatStructureDecorationKnowledge data)
    {
        this.data = data;
    }
}
