/// <summary>
/// Event payload carrying one BaseOutfitPresetData reference given at construction.
/// </summary>
public class OutfitUnlockedEventParams : IGameEventParams
{
    public BaseOutfitPresetData data;

    public OutfitUnlockedEventParams(BaseOutfitPresetData data)
    {
        this.data = data;
    }
}
