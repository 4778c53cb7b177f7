/*
 * Moves this object, which follows a parent Rigidbody2D, toward a point ahead of the player once
 * the player has stood nearly still and held a look direction long enough, so a camera tied to it
 * can peek up, down or anywhere. Update builds the input direction and advances or resets a hold
 * timer. It then eases the position toward either the body or the offset point.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerLookAtCamera : MonoBehaviour {

    public float _lookAtTimeToStart = 0.5f;
    public float _lookUpInputTolerance = 0.3f;
    public float _lookAtDistance = 10f;
    public float _lookAtSpeed = 30f;
    public bool _allDirection;
    public BehaviourManager _manager;
    public List<BaseBehaviour> _mustBeActive = new List<BaseBehaviour>();

    private float _lookAtTimer;
    private Rigidbody2D _rigidbody;
    private Vector2 _currentLookAt;

    private void Start() {
        // GetComponentInParent also checks this object itself; Start snaps to the body so easing
        // begins from it.
        _rigidbody = GetComponentInParent<Rigidbody2D>();
        transform.position = _rigidbody.transform.position;
    }

    private void OnDisable() {
        _lookAtTimer = 0;

        if (_rigidbody != null) {
            // Snapping back on disable means that re-enabling starts centred rather than easing in
            // from an old look offset.
            transform.position = _rigidbody.position;
        }
    }

    private void Update() {
        Vector2 direction = Vector2.zero;
        if (!_allDirection) {
            direction = GameUtil.MainPlayerController.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);

        } else {
            direction = GameUtil.MainPlayerController.GetNormalizedDirection(InputType.LOOK_HORIZONTAL, InputType.LOOK_VERTICAL);
            // Scaling x by the aspect ratio, e.g. 1920/1080 ≈ 1.78, makes horizontal looks reach
            // further on wide screens; the vector is then no longer unit length.
            direction.x *= (float)Screen.width / Screen.height;
        }

        if (_mustBeActive.Count == 0 || _mustBeActive.Contains(_manager._lastBehaviour)) {

            if (_rigidbody.velocity.sqrMagnitude < 1f) {

                // In vertical mode the input must be mostly up or down: with tolerance 0.3,
                // |direction.y| must be at least 0.7. No input gives a dot of 0 and resets the
                // timer.
                if (_allDirection || Mathf.Abs(Vector2.Dot(direction, Vector2.up)) >= 1f - _lookUpInputTolerance) {

                    // The timer grows only while the direction agrees with last frame's; a
                    // reversal, or the first frame after _currentLookAt was zero, resets it.
                    if (Vector2.Dot(_currentLookAt, direction) > 0) {
                        _lookAtTimer += Time.deltaTime;
                    } else {
                        _lookAtTimer = 0;
                    }

                    _currentLookAt = direction;

                } else {
                    _lookAtTimer = 0;
                }

            } else {
                _lookAtTimer = 0;
            }
        } else {
            _lookAtTimer = 0;
        }

        Vector3 targetPosition = _lookAtTimer > _lookAtTimeToStart ?
            !_allDirection ?
            _rigidbody.position + new Vector2(0, Mathf.Sign(direction.y) * _lookAtDistance)
            : _rigidbody.position + direction * _lookAtDistance
            : _rigidbody.position;

        Vector3 diff = targetPosition - transform.position;
        // Moves at most _lookAtSpeed × deltaTime per frame and never past the target, e.g. 30 ×
        // 0.02 = 0.6 units.
        transform.position += diff.normalized * Mathf.Min(diff.magnitude, _lookAtSpeed * Time.deltaTime);
    }

}
