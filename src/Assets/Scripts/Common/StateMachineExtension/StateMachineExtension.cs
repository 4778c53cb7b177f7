using UnityEngine;

/// <summary>
/// This class is used to brind an extension to custom BaseStateBehaviour.
/// It allows to run events that Unity does not have. Calls "initialize" and "onEnable".
/// </summary>
[RequireComponent(typeof(Animator))]
public class StateMachineExtension : MonoBehaviour
{
    Animator _animator;
    bool _lastEnabled;
    BaseStateBehaviour[] _behaviours;

    // Use this for initialization
    void OnEnable()
    {
        _animator = GetComponent<Animator>();

        // Behaviours are fetched again on each enable, and OnDisable and Update use this array.
        _behaviours = _animator.GetBehaviours<BaseStateBehaviour>();

        foreach (var b in _behaviours)
        {
            b.animator = _animator;
            b.Initialize();

            // OnStateEnabled fires only when the tracked state was off, so an enable already
            // reported by Update is not repeated.
            if (!_lastEnabled)
                b.OnStateEnabled();

            b.OnStateStart(_animator);
        }

        _lastEnabled = true;
    }

    /// <summary>
    /// OnStateDisabled fires only if the behaviours were last reported as enabled, so it does not
    /// double up with Update.
    /// </summary>
    private void OnDisable()
    {
        foreach (var b in _behaviours)
        {
            if (_lastEnabled)
                b.OnStateDisabled();
        }

        _lastEnabled = false;
    }

    private void Update()
    {
        // Follows the Animator's own active state and reports only transitions, one call per
        // change.
        if (_lastEnabled && _animator.isActiveAndEnabled == false)
        {
            foreach (var b in _behaviours)
            {
                if (_lastEnabled)
                    b.OnStateDisabled();
            }

            _lastEnabled = false;
        }
        else if (_lastEnabled == false && _animator.isActiveAndEnabled)
        {
            foreach (var b in _behaviours)
            {
                if (!_lastEnabled)
                     b.OnStateEnabled();
            }

            _lastEnabled = true;
        }
    }
}
