using UnityEngine;

/// <summary>
/// The conditions that must be met for a conversation to be played, must take into account season, weather, day/night and most importantly context
/// </summary>
public enum ConversationOccurance
{
    /// <summary>
    /// Numbers are explicit, so reordering entries keeps each stored value the same.
    /// </summary>
    ALWAYS = 00,
    ONCE_EVER = 10,
    ONCE_PER_SESSION = 20,
    COOLDOWN = 30,
    SHARED_COOLDOWN = 40,
    QUEST_INTRO_OUTRO = 50,
    QUEST_REMINDER = 52,
    MANUAL = 60
}
