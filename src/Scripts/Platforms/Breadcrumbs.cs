/*
 * Records a trail of ground points beneath a followed target, and teleports a character back onto
 * that trail when it stays off screen. One coroutine raycasts down from the target at a fixed
 * period and pushes each hit point into a ring buffer. Another coroutine checks every frame
 * whether the character is outside the camera view plus margins, noting when it left. Once it has
 * been off screen long enough, TryTeleport moves it to the newest recorded point that is itself
 * off screen. Teleporting only happens after teleportingEnabled is set true, because OnEnable
 * resets it to false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Breadcrumbs : MonoBehaviour
{
    public Character _myCharacter;
    public ObjectTarget _target;
    public NPCController _npcController;

    public float _breadcrumbPeriod;
    public float _maxDistanceFromSolidGround = 7.0f;

    public Vector2 _offscreenMargins;
    public float _offscreenTimeBeforeTeleport;

    /// <summary>
    /// This must be positive, because it sizes the buffer and serves as the modulus for indexing.
    /// </summary>
    public int _breadcrumbBufferSize;

    private Vector2[] _buffer;
    /// <summary>
    /// This is the slot the next push writes. The newest breadcrumb sits one slot before it.
    /// </summary>
    private int _nextIndex;
    /// <summary>
    /// This counts the valid entries and stops growing at the buffer size, so reads never reach
    /// unwritten slots.
    /// </summary>
    private int _breadcrumbCount;

    private Transform _targetTransform;
    /// <summary>
    /// This holds the time the character went off screen, or the time of the last teleport attempt.
    /// </summary>
    private float _lastOffscreenTime;

    [Header("Editor")]
    public bool viewBreadcrumbs;

    public bool teleportingEnabled { get; set; }
    private bool _isOffScreen;

    // Use this for initialization
    void OnEnable()
    {
        teleportingEnabled = false;

        _buffer = new Vector2[_breadcrumbBufferSize];
        _nextIndex = 0;

        _targetTransform = _target.GetTarget().transform;

        if (_targetTransform == null)
        {
            Debug.LogError("Breadcrumbing failed to find transform to follow");
            enabled = false;
        }
        StartCoroutine(RecordBreadcrumbCoroutine());
        StartCoroutine(TeleportCoroutine());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public bool ShouldTeleport()
    {
        bool answer = true;

        answer &= teleportingEnabled;
        answer &= _isOffScreen;
        // For example, if the character went off screen at t=10 with a delay of 2, teleporting is
        // allowed from just after t=12.
        answer &= (Time.time > _lastOffscreenTime + _offscreenTimeBeforeTeleport);

        return answer;
    }

    public void PushBreadcrumb(Vector2 position)
    {
        _buffer[_nextIndex] = position;
        _nextIndex ++;
        _nextIndex %= _breadcrumbBufferSize;
        // For example, with size 4 and pushes A to E, the buffer becomes [E,B,C,D], _nextIndex is
        // 1 and the count is 4.
        _breadcrumbCount = Mathf.Min(_breadcrumbBufferSize, _breadcrumbCount+1);
    }

    /// <summary>
    /// Index 0 is the newest crumb. With _nextIndex 1 and size 4, index 0 maps to slot 0 (E), and
    /// index 1 maps to -1, which wraps to slot 3 (D).
    /// </summary>
    public Vector2 GetBreadcrumb(int virtualIndex)
    {
        int realIndex = _nextIndex-virtualIndex-1;

        while (realIndex < 0)
        {
            realIndex += _breadcrumbBufferSize;
        }
        realIndex %= _breadcrumbBufferSize;

        return _buffer[realIndex];
    }

    public bool IsInScreen(Vector2 position)
    {
        Vector2 cameraMin = GameUtil.ExplorationCamera.ScreenCamera.ViewportToWorldPoint(Vector3.zero);
        Vector2 cameraMax = GameUtil.ExplorationCamera.ScreenCamera.ViewportToWorldPoint(Vector3.one);

        // The margins enlarge the view rectangle, so a point slightly outside the camera still
        // counts as on screen.
        cameraMin -= _offscreenMargins;
        cameraMax += _offscreenMargins;

        if (position.y > GameConst.INSIDE_OFFSET_CHECK)	// Fix a transform bug which concerns any Character on a MovingLift,
            position.y -= GameConst.INSIDE_OFFSET;	// and considers their telaport target to be the MovingLift.

        return !(position.x > cameraMax.x || position.x < cameraMin.x || position.y > cameraMax.y || position.y < cameraMin.y);
    }

    public bool TryTeleport()
    {
        // The timer is restarted even if no point is found, so a failed attempt waits another full
        // delay before retrying.
        _lastOffscreenTime = Time.time;

        bool hasFoundValidBreadrumb = false;
        Vector2 validBreadcrumb = Vector2.zero;

        // The search runs from newest to oldest, so the character lands on the most recent trail
        // point that is out of view.
        for (int i = 0; i < _breadcrumbCount; i++)
        {
            Vector2 breadcrumb = GetBreadcrumb(i);
            if (!IsInScreen(breadcrumb))
            {
                hasFoundValidBreadrumb = true;
                validBreadcrumb = breadcrumb;
                break;
            }
        }
        if (!hasFoundValidBreadrumb)
        {
            return false;
        }

        // Velocity and external force are cleared so the character does not carry old motion into
        // the new position.
        _myCharacter._physicsManager.ChangeVelocityInternal(Vector2.zero);
        _myCharacter._physicsManager.externalForce = Vector2.zero;

        _myCharacter._physicsManager.feetPosition = validBreadcrumb;

        // Pathfinder has cached some information which will maintain Character at incorrect position.
        _npcController.enabled = false;
        _npcController.enabled = true;

        return true;
    }

    IEnumerator TeleportCoroutine()
    {
        while (true)
        {
            bool isOffScreen = !IsInScreen(_myCharacter.transform.position);

            // The start time is recorded only on the transition onto off screen, so the delay
            // counts from when the character left view.
            if (isOffScreen && _isOffScreen != true)
            {
                _lastOffscreenTime = Time.time;
            }

            _isOffScreen = isOffScreen;

            if (ShouldTeleport())
            {
                TryTeleport();
            }

            yield return null;
        }
    }

    IEnumerator RecordBreadcrumbCoroutine()
    {
        while (true)
        {
            // No breadcrumb is recorded when there is no navigation-layer ground within
            // _maxDistanceFromSolidGround below the target.
            RaycastHit2D hit = Physics2D.Raycast(_targetTransform.position, Vector2.down, _maxDistanceFromSolidGround, 1 << (int)LayerType.NAVIGATION);

            if (hit.collider != null)
            {
                PushBreadcrumb(hit.point);
            }
            yield return new WaitForSeconds(_breadcrumbPeriod);
        }
    }

    void OnDrawGizmos()
    {
        if (viewBreadcrumbs)
        {
            for (int i = 0; i < _breadcrumbCount; i++)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireSphere(GetBreadcrumb(i), .5f);
            }
        }
    }
}
