/*
 * Forwards only trigger exits, with the leaving collider's attached rigidbody, to a
 * CharacterLayerZone; colliders without a rigidbody are ignored.
 */
using UnityEngine;

public class CharacterLayerZoneTransitionExit : MonoBehaviour
{
    public CharacterLayerZone _characterLayerZone;

    public bool _onlyApplyZOffset;

    private void OnTriggerExit2D(Collider2D collision) {
        if (collision.attachedRigidbody != null) {
            _characterLayerZone.ExitZone(collision.attachedRigidbody, _onlyApplyZOffset);
        }
    }
}
