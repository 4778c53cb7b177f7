// The parameters a GameEventManager event is fired with; each event type has its own class.
public interface IGameEventParams
{
}
