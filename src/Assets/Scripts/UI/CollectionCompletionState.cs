/// <summary>
/// Completion stages of a collection; EMPTY is 0 and the default.
/// </summary>
public enum CollectionCompletionState
{
    EMPTY = 0,
    QUARTER_COMPLETE = 1,
    HALF_COMPLETE = 2,
    COMPLETE = 3,
    THREE_QUARTER_COMPLETE = 4,
}
