/// <summary>
/// Two time modes; Normal is an alias of NORMAL_TIME and shares its value, 0.
/// </summary>
public enum TimeMode
{
	NORMAL_TIME = 0,
	GAME_TIME = 1,
	Normal = NORMAL_TIME
}
