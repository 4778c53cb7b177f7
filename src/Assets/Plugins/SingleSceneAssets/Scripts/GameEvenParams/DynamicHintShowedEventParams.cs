/// <summary>
/// Event payload carrying one HintData reference given at construction.
/// </summary>
public class DynamicHintShowedEventParams : IGameEventParams
{
    public HintData data;

    public DynamicHintShowedEventParams(HintData data)
    {
        this.data = data;
    }
}
