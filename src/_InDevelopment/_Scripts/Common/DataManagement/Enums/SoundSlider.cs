/// <summary>
/// Volume slider channels: MASTER, MUSIC, SFX, AMBIENCE and VOICEOVERS.
/// </summary>
public enum SoundSlider
{
	MASTER,
	MUSIC,
	SFX,
	AMBIENCE,
	VOICEOVERS
}
