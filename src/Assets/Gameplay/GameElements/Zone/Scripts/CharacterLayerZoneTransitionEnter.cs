/*
 * Forwards only trigger entries to a CharacterLayerZone, so entry and exit can sit on different
 * colliders; colliders without a rigidbody are ignored.
 */
using UnityEngine;

public class CharacterLayerZoneTransitionEnter : MonoBehaviour
{
    public CharacterLayerZone _characterLayerZone;

    public bool _onlyApplyZOffset;

    private void OnTriggerEnter2D(Collider2D collision) {
        if (collision.attachedRigidbody != null) {
            _characterLayerZone.EnterZone(collision.attachedRigidbody, _onlyApplyZOffset);
        }
    }
}
