/// <summary>
/// Sorting layer names, numbered 0 to 8 in declaration order.
/// </summary>
public enum SortingLayerEnum
{
	Background,
	Midground_Behind_Cylevo,
	Midground_Cylevo,
	Midground_Between,
	Default,
	Midground_Front,
	Foreground,
	MusicMinigame1,
	MusicMinigame2
}
