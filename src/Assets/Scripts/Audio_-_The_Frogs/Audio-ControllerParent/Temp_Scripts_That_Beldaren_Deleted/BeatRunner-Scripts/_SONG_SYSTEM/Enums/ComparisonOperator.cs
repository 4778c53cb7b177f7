using UnityEngine;

/// <summary>
/// store the operator used in song comparrisons
/// </summary>
public enum ComparisonOperator
{
    /// <summary>
    /// Negative values are valid members, so any cast from an integer must allow them.
    /// </summary>
    GREATER_OR_EQUAL = -20,
    GREATER = -10,
    EQUAL = 0,
    NOT_EQUAL = 10,
    SMALLER_OR_EQUAL = 20,
    SMALLER = 21,
    ALWAYS = 30,
    NEVER = 35
}
