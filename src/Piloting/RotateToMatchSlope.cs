/*
 * Each frame casts a ray against the ground layer and eases the target object's local rotation
 * toward the hit surface's normal. The ray points down by default and is mirrored on x when the
 * linked sprite is flipped. The target stays identity when there is no hit, or while the optional
 * collider touches no layer.
 */
using UnityEngine;

public class RotateToMatchSlope : MonoBehaviour
{
    public float _rayLength = 1f;
    public float _rotationSpeed = 1000;
    public Vector2 _rayDirection = Vector2.down;
    public Collider2D _rotateWhenColliding;
    public GameObject _objectToRotate;
    public bool _onlyCheckFirstHit;
    public tk2dSprite _mirrorSpriteHorizontalFlip;

    /// <summary>
    /// Reused buffer for RaycastNonAlloc, which reports at most 10 hits.
    /// </summary>
    RaycastHit2D[] _hits = new RaycastHit2D[10];

    void Update()
    {
        Quaternion rotation = Quaternion.identity;

        if (_rotateWhenColliding == null || _rotateWhenColliding.IsTouchingLayers())
        {
            Vector2 rayDirection = _rayDirection;
            if (_mirrorSpriteHorizontalFlip != null && _mirrorSpriteHorizontalFlip.FlipX)
            {
                rayDirection.x = -rayDirection.x;
            }

            int hitsNumber = Physics2D.RaycastNonAlloc(this.transform.position, rayDirection, _hits, _rayLength, GameUtil.GetLayerMaskFromLayer(ELayer.Ground));

            if (hitsNumber > 0)
            {
                bool hasDownHits = false;
                for (int i = 0; i < hitsNumber; ++i)
                {
                    RaycastHit2D hit = _hits[i];
                    // A hit whose normal exactly opposes the configured, unmirrored ray counts as
                    // flat ground and keeps identity; with _onlyCheckFirstHit only the first hit
                    // is tested.
                    if (hit.normal == -_rayDirection)
                    {
                        hasDownHits = true;
                        break;
                    }

                    if (_onlyCheckFirstHit)
                    {
                        break;
                    }
                }

                if (!hasDownHits)
                {
                    // Turns the reversed ray onto the first hit's normal: a downward ray meeting a
                    // 45-degree slope gives a 45-degree tilt.
                    rotation = Quaternion.FromToRotation(-rayDirection, _hits[0].normal);
                }
            }
        }

        if (_objectToRotate.transform.localRotation != rotation)
        {
            _objectToRotate.transform.localRotation =
                Quaternion.RotateTowards(_objectToRotate.transform.localRotation, rotation,
                    _rotationSpeed * Time.deltaTime);
        }
    }
}
