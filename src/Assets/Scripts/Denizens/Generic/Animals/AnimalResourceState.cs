using UnityEngine;

/// <summary>
/// Allows resources to switch animations when toggling without having to crate a separate animal type just for animations
/// </summary>
public enum AnimalResourceState
{
    /// <summary>
    /// No member is zero, so an unset value is neither state.
    /// </summary>
    SHEEP_FUR = 01,
    SHEEP_SHEARED = 02,
}
