/// <summary>
/// Behaviour event names; PLAYER_REFRESH_DOUBLE_JUMP, value 30, is the only member.
/// </summary>
public enum BehaviourEventType
{
    PLAYER_REFRESH_DOUBLE_JUMP = 30,
}
