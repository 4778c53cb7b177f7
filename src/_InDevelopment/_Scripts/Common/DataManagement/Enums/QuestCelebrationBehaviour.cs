/// <summary>
/// Quest celebration modes spaced by ten, with NO_CELEBRATION below zero at -10 and AUTOMATIC at 0.
/// </summary>
public enum QuestCelebrationBehaviour
{
	NO_CELEBRATION = -10,
	AUTOMATIC = 0,
	STANDARD = 10,
	SUBQUEST = 20,
	CELEBRATE_IF_NOT_LOADING = 30,
	TOAST = 40
}
