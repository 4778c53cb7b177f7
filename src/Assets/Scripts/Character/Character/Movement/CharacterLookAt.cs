using UnityEngine;

/// <summary>
/// Used to track which character is interacting with another, important for looking at a character and facing towards them
/// </summary>
public enum CharacterLookAt
{
    /// <summary>
    /// UNDEFINED is zero and is the default of any unset field.
    /// </summary>
    UNDEFINED = 0,
    INTERACTING_CHARACTER = 1,
    LEFT = 10,
    RIGHT = 20,
    STELLA = 30,
    NOT_STELLA = 35,
    CAT = 40,
    OBJECT_TARGET = 50,

}
