/*
 * Holds a bounce strength value. StartBounce restarts an optional object by deactivating it and
 * then reactivating it.
 */
using UnityEngine;

public class BouncingSurface : MonoBehaviour
{
    public GameObject _enableWhenBoucing;
    public float _bounceStrength = 0.7f;

    public void StartBounce()
    {
        if (_enableWhenBoucing)
        {
            _enableWhenBoucing.SetActive(false);
            // Toggling it off and on re-runs the object's OnEnable handlers even if it was already
            // active.
            _enableWhenBoucing.SetActive(true);
        }
    }
}
