/*
 * Turns a character to face a target position each time this component is enabled. The character
 * is looked up once in Awake, through an ObjectTarget if present, and a missing character or
 * look-at target is logged there.
 */
using UnityEngine;

public class CharacterFaceTowardsOnEnable : MonoBehaviour {

    public Transform _characterTarget;
    public Transform _lookAtTarget;

    private Character _character;

    private void Awake() {
        ObjectTarget ot = _characterTarget.GetComponent<ObjectTarget>();
        if (ot != null) {
            GameObject to = ot.GetTarget();
            if (to != null) {
                _character = to.GetComponent<Character>();
            }
        } else {
            _character = _characterTarget.GetComponent<Character>();
        }

        if (_character == null || _lookAtTarget == null) {
            Debug.LogError("Could not find Character class on targetCharacter or you<re missing a look at target.");
            return;
        }
    }

    private void OnEnable() {

        // Reads the look-at target's position at enable time, so later movement of the target has
        // no effect until the next enable.
        _character.FaceTowardsPosition(_lookAtTarget.position, false);


    }
}
