/*
 * Each frame, rotates either the rigidbody's transform or only the sprite so _baseDirection points
 * along the current velocity. Zero velocity leaves the rotation untouched. With a sprite and
 * _inverseRotationWhenOpposed set, velocity against the base direction rotates from the reversed
 * base instead, and can flip the sprite. Disabling resets the rotation to identity.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class RotateToMatchVelocity : MonoBehaviour
{
    private Rigidbody2D _rigidbody;
    public Vector2 _baseDirection = Vector2.right;
    /// <summary>
    /// Values saved under the name _flipWhenGoingOpposed load into this field.
    /// </summary>
    [FormerlySerializedAs("_flipWhenGoingOpposed")]
    public bool _inverseRotationWhenOpposed;
    public bool _flipWhenDirectionOpposed;
    public tk2dSprite _sprite;
    public bool _onlyRotateSprite;
    private bool _isInit;

    private void Start()
    {
        this.UpdateRotation();
        this._isInit = true;
    }

    private void OnEnable()
    {
        // Skips the first enable, since Start performs the first update.
        if(!this._isInit)
        {
            return;
        }
        this.UpdateRotation();
    }

    public void UpdateRotation()
    {
        if(this._rigidbody == null)
        {
            this._rigidbody = this.GetComponentInParent<Rigidbody2D>();
        }
        Quaternion quaternion = Quaternion.identity;
        if(this._rigidbody.velocity != Vector2.zero)
        {
            if(this._sprite != null && this._inverseRotationWhenOpposed)
            {
                // A negative dot product means the velocity is more than 90 degrees from the base
                // direction.
                if(Vector2.Dot(this._rigidbody.velocity, this._baseDirection) < 0f)
                {
                    // Example: base (1, 0) and velocity (-1, 0.2) give about 11 degrees clockwise,
                    // where rotating from the base would give about 169 degrees.
                    quaternion = Quaternion.FromToRotation(-this._baseDirection, this._rigidbody.velocity);
                    if(this._flipWhenDirectionOpposed)
                    {
                        this._sprite.FlipX = true;
                    }
                }
                else
                {
                    quaternion = Quaternion.FromToRotation(this._baseDirection, this._rigidbody.velocity);
                    if(this._flipWhenDirectionOpposed)
                    {
                        this._sprite.FlipX = false;
                    }
                }
            }
            else
            {
                quaternion = Quaternion.FromToRotation(this._baseDirection, this._rigidbody.velocity);
            }
            // _onlyRotateSprite needs _sprite assigned; otherwise the rigidbody's transform is
            // rotated.
            if(this._onlyRotateSprite)
            {
                this._sprite.transform.rotation = quaternion;
            }
            else
            {
                this._rigidbody.transform.rotation = quaternion;
            }
        }
    }

    private void Update()
    {
        this.UpdateRotation();
    }

    private void OnDisable()
    {
        // Clears whichever transform UpdateRotation rotated; if no rigidbody was ever found,
        // nothing is reset.
        if(this._sprite != null && this._onlyRotateSprite)
        {
            this._sprite.transform.rotation = Quaternion.identity;
        }
        else
        {
            if(this._rigidbody == null)
            {
                return;
            }
            this._rigidbody.transform.rotation = Quaternion.identity;
        }
    }
}
