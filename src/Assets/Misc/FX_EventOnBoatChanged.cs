/*
 * Invokes a UnityEvent when the boat manager reports a boat change, but ignores changes until a
 * frame countdown reaches zero. The countdown only runs while the object is enabled, and the
 * subscription lasts from enable to disable.
 */
using UnityEngine;
using UnityEngine.Events;

public class FX_EventOnBoatChanged : MonoBehaviour
{
    public UnityEvent _onBoatChanged;
    public int _framesBeforeActive;

    private void OnEnable()
    {
        GameUtil.BoatManager.BoatChanged += OnBoatChanged;
    }

    private void OnDisable()
    {
        GameUtil.BoatManager.BoatChanged -= OnBoatChanged;
    }

    private void Update()
    {
        if (_framesBeforeActive > 0)
        {
            _framesBeforeActive--;
        }
    }

    void OnBoatChanged()
    {
        if (_framesBeforeActive <= 0)
        {
            _onBoatChanged.Invoke();
        }
    }
}
