/*
 * Registers this object as a boat stopper while it is enabled: it is added on enable and removed
 * on disable, on destroy, and at navigation start when _removeOnNavigationStart is set.
 */
using UnityEngine;

public class AddBoatStopperReferenceOnEnable : MonoBehaviour, IBoatStopper
{
    public bool _removeOnNavigationStart;
    public bool _isTemp;

    void Awake()
    {
        if (_removeOnNavigationStart)
        {
            GameUtil.NavSystem.NavigationStarted += OnNavigationStarted;
        }
    }

    public void OnEnable()
    {
        GameUtil.BoatStopperManager.AddStopper(this, false);
    }

    public void OnDisable()
    {
        // Removal on disable means the later destroy or navigation start may call RemoveStopper
        // for an object already removed.
        GameUtil.BoatStopperManager.RemoveStopper(this);
    }

    public bool IsValid()
    {
        // Validity depends only on destruction, not on whether the object is currently enabled.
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
