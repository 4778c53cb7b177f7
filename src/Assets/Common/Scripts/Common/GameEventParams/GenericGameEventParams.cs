/// <summary>
/// Event payload carrying one free-form info string, matched by BaseOnGameEvent's filter.
/// </summary>
public class GenericGameEventParams : IGameEventParams
{
    public string info;

    public GenericGameEventParams(string aInfo)
    {
        info = aInfo;
    }
}
