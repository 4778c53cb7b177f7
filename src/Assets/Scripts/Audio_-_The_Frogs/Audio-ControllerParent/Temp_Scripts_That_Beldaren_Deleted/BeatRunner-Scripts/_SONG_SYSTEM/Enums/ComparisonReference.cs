using UnityEngine;

/// <summary>
/// when parsing All it means everything needs to be the same
/// when parsing Any it means that at leat one of the parsed values matches
/// </summary>
public enum ComparisonReference
{
    /// <summary>
    /// COUNT is zero, so a default or unset field reads as COUNT.
    /// </summary>
    COUNT = 0,
    ALL = 10,
    ANY = 20,
}
