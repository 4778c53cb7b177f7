/// <summary>
/// Bubble state changes; NONE is 0, the default for an unset value.
/// </summary>
public enum BubbleStateChange
{
    NONE = 00,
    SHOW = 10,
    HIDE = 20,
}
