/// <summary>
/// Event payload carrying one NavObject reference given at construction.
/// </summary>
public class NavObjectReachedGameEventParams : IGameEventParams
{
    public NavObject navObject;

    public NavObjectReachedGameEventParams(NavObject aNavObject)
    {
        navObject = aNavObject;
    }
}
