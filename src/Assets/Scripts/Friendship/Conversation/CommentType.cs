/// <summary>
/// Proximity triggers for comments; NONE is 0, the default for unset fields.
/// </summary>
public enum CommentType
{
    NONE = 00,
    ON_MAIN_PLAYER_CLOSE = 10,
    ON_ANYONE_CLOSE = 20,
    ON_NPC_CLOSE = 30,
    ON_ANY_PLAYER_CLOSE = 40,
}
