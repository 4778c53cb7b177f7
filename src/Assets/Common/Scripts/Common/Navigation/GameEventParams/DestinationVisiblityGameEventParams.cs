/// <summary>
/// Event payload pairing a navigation destination with a visibility value and a flag saying whether
/// the change came through exploration.
/// </summary>
public class DestinationVisiblityGameEventParams : IGameEventParams
{
    public NavDestination destination;
    public NavVisibility visibility;
    public bool byExploration;
    
    public DestinationVisiblityGameEventParams(NavDestination aDestination, NavVisibility aVisibility, bool aByExploration)
    {
        destination = aDestination;
        visibility = aVisibility;
        byExploration = aByExploration;
    }
}
