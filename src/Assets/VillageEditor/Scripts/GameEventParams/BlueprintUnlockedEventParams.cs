/// <summary>
/// Event payload carrying one BoatComponentData reference given at construction.
/// </summary>
public class BlueprintUnlockedEventParams : IGameEventParams
{
    public BoatComponentData data;

    public BlueprintUnlockedEventParams(BoatComponentData data)
    {
        this.data = data;
    }
}
