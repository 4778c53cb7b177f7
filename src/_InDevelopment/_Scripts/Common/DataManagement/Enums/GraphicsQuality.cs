/// <summary>
/// Two graphics quality levels: LOW is 0 and HIGH is 1.
/// </summary>
public enum GraphicsQuality
{
	LOW,
	HIGH
}
