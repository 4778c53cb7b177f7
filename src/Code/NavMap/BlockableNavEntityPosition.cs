/*
 * Sets a nav entity's blocked flag and flips two lists of objects based on the 2D distance between
 * this transform and a target. UpddateState runs on enable, on each nav-system update request and
 * whenever the configured trigger event fires.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BlockableNavEntityPosition : MonoBehaviour
{
    public BlockableNavEntity _navEntity;
    public Transform _targetPosition;
    public float _wantedDistance = 1f;
    public GameEventType _trigger;

    public bool _changeBlockedValue = true;
    public bool _checkCloseToTarget = true;

    [FormerlySerializedAs("_enableWhenBlocked")]
    public List<GameObject> _enableWhenClose;
    [FormerlySerializedAs("_disableWhenBlocked")]
    public List<GameObject> _disableWhenClose;

    void OnEnable()
    {
        GameUtil.NavSystem.NavSystemShouldUpdate += UpddateState;
        GameUtil.EventManager.SubscribeToEvent(_trigger, OnEventReceived);
        UpddateState();
    }

    void OnDisable()
    {
        GameUtil.EventManager.UnsubscribeToEvent(_trigger, OnEventReceived);
        GameUtil.NavSystem.NavSystemShouldUpdate -= UpddateState;
    }

    private void OnEventReceived(GameEventType arg1, IGameEventParams arg2)
    {
        UpddateState();
    }

    private void UpddateState()
    {
        // Close means strictly less than _wantedDistance, measured on x and y only.
        var closeToTarget = Vector2.Distance(transform.position, _targetPosition.position) < _wantedDistance;
        // With _checkCloseToTarget set, being far counts as blocked; with it cleared the test
        // inverts, so being close blocks. For example, distance 2, wanted 1, with checking on: the
        // target is far, so this branch runs. In this branch _enableWhenClose objects are
        // activated and _disableWhenClose objects deactivated; the else branch does the reverse.
        if ((_checkCloseToTarget && !closeToTarget) || (!_checkCloseToTarget && closeToTarget))
        {
            if (_changeBlockedValue)
            {
                _navEntity.blocked = true;
            }

            foreach (var item in _enableWhenClose)
            {
                item.SetActive(true);
            }

            foreach (var item in _disableWhenClose)
            {
                item.SetActive(false);
            }
        }
        else
        {
            if (_changeBlockedValue)
            {
                _navEntity.blocked = false;
            }

            foreach (var item in _enableWhenClose)
            {
                item.SetActive(false);
            }

            foreach (var item in _disableWhenClose)
            {
                item.SetActive(true);
            }
        }
    }
}
