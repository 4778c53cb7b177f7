/*
 * Moves this object each LateUpdate toward a target. With _useAgendaTarget set, the target is the
 * first AgendaTarget from GameUtil.AgendaTargetManager; otherwise it is the ObjectTarget closest
 * to this transform. The target position gets _targetOffset and is clamped into the box spanned by
 * _limitA and _limitB. It is then approached at _moveSpeed units per second, or snapped to when
 * the speed is not positive. If _recenterOnEnable is set, Initialize snaps straight to the target
 * on enable and whenever the target is changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FollowObjectMovement : MonoBehaviour
{
    public float _moveSpeed = 5f;

    public bool _useAgendaTarget;
    public ObjectTarget _followObject;
    public AgendaTarget _agendaTarget;
    public Vector2 _targetOffset;

    public bool _followX = true, _followY = true;
    /// <summary>
    /// Reports whether a target was found on the most recent search.
    /// </summary>
    public bool _foundTarget;

    public bool _recenterOnEnable = true;

    [Header("If both limit are set, will clamp in a box defined by both (will handle rotation correctly)")]
    public Transform _limitA;
    public Transform _limitB;

    public bool _compensateInsideOffset = true;

    void OnEnable()
    {
        Initialize();
    }

    void LateUpdate()
    {
        _foundTarget = false;
        Vector2 targetPos = Vector2.zero;

        if (_useAgendaTarget)
        {
            var targetsArray = GameUtil.AgendaTargetManager.GetAllTargets(_agendaTarget);
            if (targetsArray != null && targetsArray.Count > 0)
            {
                targetPos = targetsArray[0].transform.position;
                _foundTarget = true;
            }
        }
        else
        {
            GameObject foundTarget = _followObject.GetClosestTarget(transform);

            if (foundTarget != null)
            {
                targetPos = foundTarget.transform.position;
                _foundTarget = true;
            }
        }

        if (_foundTarget)
        {
            // Targets at y 800 or above are shifted down by 1000 before offset and clamping, so y
            // 850 becomes -150.
            if (_compensateInsideOffset && targetPos.y >= 800)
            {
                targetPos.y -= 1000;
            }

            targetPos = ClampPosition(targetPos + _targetOffset);

            if (_moveSpeed > 0)
            {
                Vector2 dir = targetPos - (Vector2)transform.position;
                if (false == _followX)
                {
                    dir.x = 0;
                }
                if (false == _followY)
                {
                    dir.y = 0;
                }

                // Moves at most _moveSpeed * deltaTime units along dir without passing the target.
                // Speed 5 and deltaTime 0.02 give 0.1 units, and a gap of 0.05 is closed exactly
                // because the factor is capped at 1. A zero dir makes the ratio infinite, the cap
                // turns it into 1 and nothing moves; z is kept.
                transform.position = transform.position + (Vector3)dir * Mathf.Min(_moveSpeed * Time.deltaTime / dir.magnitude, 1);
            }
            else
            {
                // Snaps x and y to the target and keeps z; _followX and _followY are not consulted
                // on this path.
                transform.position = new Vector3(targetPos.x, targetPos.y, transform.position.z);
            }
        }
    }

    /// <summary>
    /// Unlike LateUpdate, axes that are not followed keep their current value here, and no y shift
    /// is applied.
    /// </summary>
    void Initialize()
    {
        if (_recenterOnEnable)
        {
            Vector2 targetPos = Vector2.zero;
            _foundTarget = false;
            if (_useAgendaTarget)
            {
                var targetsArray = GameUtil.AgendaTargetManager.GetAllTargets(_agendaTarget);
                if (targetsArray != null && targetsArray.Count > 0)
                {
                    targetPos = targetsArray[0].transform.position;
                    _foundTarget = true;
                }
            }
            else
            {
                GameObject foundTarget = _followObject.GetClosestTarget(transform);

                if (foundTarget != null)
                {
                    targetPos = foundTarget.transform.position;
                    _foundTarget = true;
                }
            }

            if (_foundTarget)
            {
                targetPos = ClampPosition(targetPos + _targetOffset);
                if(false == _followX)
                {
                    targetPos.x = transform.position.x;
                }
                if(false == _followY)
                {
                    targetPos.y = transform.position.y;
                }
                transform.position = new Vector3(targetPos.x, targetPos.y, transform.position.z);
            }

        }
    }

    /// <summary>
    /// Clamps into the axis-aligned box between the two limit positions, taking whichever is larger
    /// on each axis as the upper bound; A at x 5 and B at x -3 limit x to [-3, 5]. With either
    /// limit missing, the position is returned unchanged.
    /// </summary>
    private Vector2 ClampPosition(Vector2 targetPos)
    {
        if (_limitA && _limitB)
        {
            if (_limitA.position.x > _limitB.position.x)
            {
                targetPos.x = Mathf.Clamp(targetPos.x, _limitB.position.x, _limitA.position.x);
            }
            else
            {
                targetPos.x = Mathf.Clamp(targetPos.x, _limitA.position.x, _limitB.position.x);
            }

            if (_limitA.position.y > _limitB.position.y)
            {
                targetPos.y = Mathf.Clamp(targetPos.y, _limitB.position.y, _limitA.position.y);
            }
            else
            {
                targetPos.y = Mathf.Clamp(targetPos.y, _limitA.position.y, _limitB.position.y);
            }
        }

        return targetPos;
    }

    public void ChangeObjectTarget(ObjectTarget newTarget)
    {
        _followObject = newTarget;

        Initialize();
    }

    public void ChangeAgendaTarget(AgendaTarget newTarget)
    {
        _agendaTarget = newTarget;

        Initialize();
    }
}
