/// <summary>
/// Event payload carrying one NavDestination reference given at construction.
/// </summary>
public class DestinationGameEventParams : IGameEventParams
{
    public NavDestination destination;

    public DestinationGameEventParams(NavDestination aDestination)
    {
        destination = aDestination;
    }
}
