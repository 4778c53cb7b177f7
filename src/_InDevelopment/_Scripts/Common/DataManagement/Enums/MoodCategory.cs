/// <summary>
/// Mood categories, with small values 0 to 3 and two larger ones at 1000 and 1010.
/// </summary>
public enum MoodCategory
{
	NONE = 0,
	HUG = 1,
	EXCLUSIVE = 2,
	HOUSE = 3,
	SNAKE_DRAGON = 1000,
	FROG_FOOD = 1010
}
