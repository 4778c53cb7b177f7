/*
 * Keeps a shared registry of every enabled instance so each player's camera bounds can react to
 * the others. In LateUpdate each instance measures how far apart all bounds centres are and turns
 * that spread into a camera speed modifier. When it has no morph of its own, it borrows the active
 * morph of a nearby instance, and drops it again once no such instance remains. Merged instances
 * report no active morph, so a borrowed morph is never borrowed again.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerSyncCameraBounds : CameraBounds {

    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it, so the count is at least one while
    /// an enabled instance runs LateUpdate, and the average divides by a non-zero count.
    /// </summary>
    private static List<PlayerSyncCameraBounds> _playerCameraBounds = new List<PlayerSyncCameraBounds>();
    /// <summary>
    /// Scratch buffer shared by all instances, resized each LateUpdate to match the registry.
    /// </summary>
    private static List<Vector2> _boundPositions = new List<Vector2>();

    public AnimationCurve _speedModifierVsDistance;
    public float _morphMergeTreshold = 10f;

    private bool _isMorphMerged;

    protected override void OnEnable() {
        base.OnEnable();
        _playerCameraBounds.Add(this);
    }

    protected override void OnDisable() {
        base.OnDisable();
        _playerCameraBounds.Remove(this);
        transform.parent = _initialParent;
    }

    public override void LateUpdate() {
        base.LateUpdate();

        GameUtil.ResizeStructList(_boundPositions, _playerCameraBounds.Count);

        Vector2 average = Vector2.zero;
        for (int i = 0; i < _playerCameraBounds.Count; i++) {
            _boundPositions[i] = _playerCameraBounds[i].transform.TransformPoint(_playerCameraBounds[i]._initialCameraBounds.center);
            average += _boundPositions[i];
        }
        average /= _playerCameraBounds.Count;

        float maxDistance = 0;
        for (int i = 0; i < _playerCameraBounds.Count; i++) {
            // Vertical gaps are scaled by the screen aspect ratio, so on a 16:9 display a vertical
            // gap of 1 counts as about 1.78, comparable with horizontal gaps.
            maxDistance = Mathf.Max(maxDistance, Mathf.Abs(average.x - _boundPositions[i].x));

            float aspectRatio = (float)Screen.currentResolution.width / Screen.currentResolution.height;
            maxDistance = Mathf.Max(maxDistance, aspectRatio * Mathf.Abs(average.y - _boundPositions[i].y));
        }

        _cameraSpeedModifier = _speedModifierVsDistance.Evaluate(maxDistance);

        PlayerSyncCameraBounds matchingBound = null;
        if (!HasActiveMorph()) {
            for (int i = 0; i < _playerCameraBounds.Count; i++) {

                if (_playerCameraBounds[i] != this && _playerCameraBounds[i].HasActiveMorph()) {
                    // Only the first other instance with an active morph whose initial position
                    // lies within _morphMergeTreshold is used. The search also runs every frame
                    // while this instance is merged, so the borrowed morph is released once no
                    // instance matches.
                    if (Vector2.Distance(_playerCameraBounds[i].initialPosition, initialPosition) <= _morphMergeTreshold) {
                        matchingBound = _playerCameraBounds[i];
                        break;
                    }
                }
            }
        }

        if (!_isMorphMerged && matchingBound != null) {
            CopyMorph(matchingBound, 3f);
            _isMorphMerged = true;
        } else if (_isMorphMerged && matchingBound == null) {
            RemoveMorph(4f);
            _isMorphMerged = false;
        }
    }

    public override void AddMorph(ObjectTarget boundCenter, bool isStaticMorph, Vector2 extent, float morphTime, float morphPositionSpeed = -1f, float morphScaleSpeed = -1) {
        base.AddMorph(boundCenter, isStaticMorph, extent, morphTime, morphPositionSpeed, morphScaleSpeed);
        // A morph added directly replaces any borrowed one, so the merge flag is cleared.
        _isMorphMerged = false;
    }

    public override bool HasActiveMorph() {
        return !_isMorphMerged && base.HasActiveMorph();
    }
}
