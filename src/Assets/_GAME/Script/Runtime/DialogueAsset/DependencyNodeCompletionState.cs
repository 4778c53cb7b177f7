/// <summary>
/// Completion states with gapped values, ordered Invalid, Blocker, Warning, then Valid.
/// </summary>
public enum DependencyNodeCompletionState
{
    Invalid = 0,
    Blocker = 5,
    Warning = 10,
    Valid = 20
}
