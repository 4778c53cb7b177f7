/*
 * Mirrors a transform's local scale on X and/or Y each time the component is enabled. By default
 * it applies the same multiplication again on disable, which restores the original scale.
 */
using UnityEngine;

public class FlipObjectOnEnable : MonoBehaviour
{
    public bool _flipX = true;
    public bool _flipY;

    public Transform _objectToFlip;

    [Space(8)]
    public bool _inverseOperationOnDisable = true;

    private Vector2 _scaleMultiplier = new Vector2(1, 1);

    void OnEnable()
    {
        if (_flipX)
        {
            _scaleMultiplier.x = -1;
        }
        if (_flipY)
        {
            _scaleMultiplier.y = -1;
        }
        Flip();
    }

    private void Flip()
    {
        if (_objectToFlip != null)
        {
            Transform t = _objectToFlip.transform;

            t.localScale = Vector3.Scale(t.localScale, new Vector3(_scaleMultiplier.x, _scaleMultiplier.y, 1f));
        }
    }

    void OnDisable()
    {
        if (_objectToFlip != null && _inverseOperationOnDisable)
        {
            Transform t = _objectToFlip.transform;

            // Multiplying by -1 a second time cancels the first flip. For example, scale (2,3,1)
            // with X flipping becomes (-2,3,1) on enable and returns to (2,3,1) here. With the
            // inverse option off, the object stays flipped until the next enable flips it back.
            t.localScale = Vector3.Scale(t.localScale, new Vector3(_scaleMultiplier.x, _scaleMultiplier.y, 1f));
        }
    }
}
