/*
 * Makes the player float slowly up and down once the alternative accept button has been held for
 * 1.5 seconds, provided it was pressed while grounded and the player touches a collider tagged
 * "MeditateZone". When it starts, flying and automatic one-way platform passthrough are switched
 * on and a vertical path is fixed from the current position. Each execute step eases the body
 * along that path back and forth. Releasing the button ends the behaviour and clears both flags.
 */
using UnityEngine;

public class PlayerMeditateBehaviour : BaseBehaviour {
    [SerializeField]
    public float _levitateSpeed = 0.5f;
    [SerializeField]
    public float _yMovementLength = 5;

    private float _timeButtonPressed;
    private float _timeToHoldButtonToStartBehaviour = 1.5f;

    private Collider2D[] _currentlyTouching = new Collider2D[20];
    private int _nbTouching;

    //levitate
    private Vector2 _initialPosition;
    private Vector2 _destinationPosition;
    private float _floatTimer = 0;
    private float _movementLength;
    private float _lerpValue;
    private PlayerOneWayPlatformManager _platformManager;

    protected override void Awake() {
        base.Awake();
        _platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
    }

    protected override void InitiateInternal() {
        base.InitiateInternal();
        _manager.physicsManager.isFlying = true;
        _platformManager._automaticPassthrough = true;
        _initialPosition = _rbProxy.position + .1f * Vector2.up;
        // The path is purely vertical, so _movementLength always equals the absolute value of
        // _yMovementLength.
        _destinationPosition = _initialPosition + Vector2.up * _yMovementLength;
        _movementLength = (_destinationPosition - _initialPosition).magnitude;
    }

    protected override void ExecuteInternal() {
        base.ExecuteInternal();
        // PingPong turns the elapsed time into a distance bouncing between 0 and the path length,
        // and dividing gives 0..1; with speed 0.5 and length 5, at 4 s PingPong(2, 5) = 2 gives
        // 0.4, and a full up-and-down cycle takes 20 s.
        _lerpValue = Mathf.PingPong(_floatTimer * _levitateSpeed, _movementLength) / _movementLength;
        _floatTimer += Time.deltaTime;
        _lerpValue = Mathf.SmoothStep(0f, 1f, _lerpValue);


        _objectRoot.GetComponent<Rigidbody2D>().interpolation = RigidbodyInterpolation2D.None;
        _rbProxy.position = Vector2.Lerp(_initialPosition, _destinationPosition, _lerpValue);
        _objectRoot.GetComponent<Rigidbody2D>().interpolation = RigidbodyInterpolation2D.None;

        if (controller.GetActionStop(InputType.ACTION_ACCEPT_ALTERNATIVE)) {
            Terminate();
        }
    }

    protected override void TerminateInternal() {
        base.TerminateInternal();

        _manager.physicsManager.isFlying = false;
        _platformManager._automaticPassthrough = false;
    }

    private bool InMeditationZone() {
        // Only the first _nbTouching entries are filled, and at most 20 colliders fit in the
        // buffer.
        _currentlyTouching = new Collider2D[20];
        _nbTouching = _manager.physicsManager.GetCurrentlyTouchingColliders(LayerType.COLLIDE_PLAYER_ONLY, true, _currentlyTouching);
        for (int i = 0; i < _nbTouching; i++) {
            if (_currentlyTouching[i].CompareTag("MeditateZone")) {
                return true;
            }
        }
        return false;
    }

    public override bool CanExecute() {
        bool _bHold = false;

        // The press time is recorded only when the press begins on the ground, so a press started
        // in the air never counts toward the hold.
        if (controller.GetActionStart(InputType.ACTION_ACCEPT_ALTERNATIVE) && _manager.physicsManager.isGrounded) {
            _timeButtonPressed = Time.time;
        }

        // A zero time means no grounded press was ever recorded; for example, pressed at 10.0, the
        // hold succeeds from 11.5 onward while the button stays down.
        if (controller.GetAction(InputType.ACTION_ACCEPT_ALTERNATIVE) && _timeButtonPressed != 0 && Time.time - _timeButtonPressed >= _timeToHoldButtonToStartBehaviour) {
            _bHold = true;
        }

        return base.CanExecute()
            && _bHold
            && InMeditationZone();
    }
}
