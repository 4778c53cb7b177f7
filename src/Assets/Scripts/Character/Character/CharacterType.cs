/// <summary>
/// Character kinds; Cylevo shares AdditionalPlayer's value 2, so the two compare equal.
/// </summary>
public enum CharacterType
{
    Player = 0,
    NPC = 1,
    AdditionalPlayer = 2,
    Cylevo = AdditionalPlayer,
}
