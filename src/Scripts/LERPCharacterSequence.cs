/*
 * Sequence step that moves a resolved Character to a destination and ends when the move finishes.
 * OnEnable starts the sequence and resolves the character either through an ObjectTarget on
 * _characterTarget or directly. It then either asks the character's _lerp to move, or, with no
 * destination or when already within _skipIfCloser on x, waits one frame and reports success. The
 * completion callback faces the look-at target, toggles the reached and not-reached object groups
 * and ends the sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LERPCharacterSequence : SequentiableBehaviour
{
    public Transform _characterTarget;
    [Tooltip("Optional: If provided, character will try to LERP to the destination")]
    public Transform _destination;
    [Tooltip("Optional: If bigger than zero, will skip the sequence if closer than the value")]
    public float _skipIfCloser = 0.1f;
    [Tooltip("Optional: If provided, character will face the given transform after movement")]
    public Transform _lookatDirection;
    public float _slopeTolerance = 0.5f;
    public string _inAnimationOverride;
    public GameObject[] _enableIfDestinationReached;
    public GameObject[] _enableIfDestinationNotReached;
    public float _speedOverride = -1f;

    Character _character;

    private void OnEnable()
    {
        StartSequence();

        // Cleared so a character resolved on an earlier enable is not reused if resolution fails
        // this time.
        _character = null;
        ObjectTarget objectTarget = _characterTarget.GetComponent<ObjectTarget>();
        if (objectTarget != null)
        {
            GameObject targetGo = objectTarget.GetTarget();
            if (targetGo != null)
            {
                _character = targetGo.GetComponent<Character>();
            }
        }
        else
        {
            _character = _characterTarget.GetComponent<Character>();
        }

        if (_character == null)
        {
            Debug.LogError("Could not find Character class on targetCharacter");
            // Returns without ending the sequence when no Character is found.
            return;
        }

        if (_destination != null)
        {
            // Only the x distance is compared; e.g. with _skipIfCloser 0.1, a character at x=4.95
            // and a destination at x=5 skips the move and counts as reached.
            if (Mathf.Abs(_destination.position.x - _character.transform.position.x) >= _skipIfCloser)
            {
                _character._lerp.LERPToLocation(_destination.position, _slopeTolerance, 0, _inAnimationOverride, LERPToLocationCompletedCallback, speedOverride: _speedOverride);
            }
            else
            {
                StartCoroutine(WaitForEndOfFrame());
            }
        }
        else
        {
            StartCoroutine(WaitForEndOfFrame());
        }
    }

    /// <summary>
    /// Defers the success callback by one frame instead of calling it inline from OnEnable.
    /// </summary>
    IEnumerator WaitForEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        LERPToLocationCompletedCallback(true);
    }

    void LERPToLocationCompletedCallback(bool reachedDestination)
    {
        if (_lookatDirection != null)
        {
            _character.FaceTowardsPosition(_lookatDirection.position);
        }

        foreach (GameObject go in _enableIfDestinationReached)
        {
            go.SetActive(reachedDestination);
        }
        foreach (GameObject go in _enableIfDestinationNotReached)
        {
            go.SetActive(!reachedDestination);
        }
        EndSequence();
    }
}
