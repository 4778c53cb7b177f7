/// <summary>
/// Which of the two characters is being played: STELLA is 0 and the default, DAFFODIL is 1.
/// </summary>
public enum CharacterPlayed
{
    STELLA = 0,
    DAFFODIL = 1,
}
