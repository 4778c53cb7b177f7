/*
 * Registers this object as a boat stopper with the shared manager on every enable, and unregisters
 * it on destruction, or at navigation start when _removeOnNavigationStart is set.
 */
using UnityEngine;

public class AddBoatStopperReference : MonoBehaviour, IBoatStopper
{
    public bool _removeOnNavigationStart;
    public bool _isTemp;

    /// <summary>
    /// The navigation handler is attached once here and detached in OnDestroy.
    /// </summary>
    void Awake()
    {
        if (_removeOnNavigationStart)
        {
            GameUtil.NavSystem.NavigationStarted += OnNavigationStarted;
        }
    }

    public void OnEnable()
    {
        // Nothing unregisters on disable, so each re-enable calls AddStopper again for the same
        // object.
        GameUtil.BoatStopperManager.AddStopper(this, false);
    }

    public bool IsValid()
    {
        // A disabled but living object still counts as valid; only destruction makes this false.
        if (IsDestroyed())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Is this context temporary?
    /// </summary>
    public bool IsTemp()
    {
        return _isTemp;
    }

    public void OnDestroy()
    {
        GameUtil.BoatStopperManager.RemoveStopper(this);
        if (_removeOnNavigationStart)
        {
            GameUtil.NavSystem.NavigationStarted -= OnNavigationStarted;
        }
    }

    public bool IsDestroyed()
    {
        // A destroyed object compares equal to null while its managed reference still exists
        return gameObject == null && !ReferenceEquals(gameObject, null);
    }

    void OnNavigationStarted()
    {
        GameUtil.BoatStopperManager.RemoveStopper(this);
    }
}
