/// <summary>
/// Parameterless, void-returning delegate type.
/// </summary>
public delegate void SimpleDelegate();
