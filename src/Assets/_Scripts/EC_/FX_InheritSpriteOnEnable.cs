/*
 * Copies the sprite, and optionally the local scale, from one SpriteRenderer onto another each
 * time the object is enabled, then invokes _onDone.
 */
using UnityEngine;
using UnityEngine.Events;

public class FX_InheritSpriteOnEnable : MonoBehaviour
{
    public SpriteRenderer _renderer;
    public SpriteRenderer _inheritFrom;
    public bool _inheritScale;
    public UnityEvent _onDone;

    void OnEnable()
    {
        _renderer.sprite = _inheritFrom.sprite;
        if (_inheritScale)
        {
            _renderer.transform.localScale = _inheritFrom.transform.localScale;
        }

        _onDone.Invoke();
    }
}
