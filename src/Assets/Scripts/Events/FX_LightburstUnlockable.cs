using UnityEngine;
using UnityEngine.Events;

// Something locked that Stella's light burst (the expand-everlight hit box, layer 30) opens: while _lockState is on,
// the burst turns it off and plays the unlock; with _lockState off it no longer reacts.
public class FX_LightburstUnlockable : MonoBehaviour
{
    public bool _lockState = true;
    public UnityEvent _onUnlock = new UnityEvent();

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (_lockState && collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
        {
            // Cleared before invoking, so the unlock fires once even if a listener makes the burst
            // touch this collider again.
            _lockState = false;
            _onUnlock.Invoke();
        }
    }
}
