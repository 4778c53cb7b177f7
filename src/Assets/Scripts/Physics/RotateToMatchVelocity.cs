using System;
using UnityEngine;
using UnityEngine.Serialization;

public class RotateToMatchVelocity : MonoBehaviour
{
    private Rigidbody2D _rigidbody;
    public Vector2 _baseDirection = Vector2.right;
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
        if(!this._isInit)
        {
            return;
        }
        this.UpdateRotation();
    }

    public void UpdateRotation()
    {
        if((UnityEngine.Object)this._rigidbody == (UnityEngine.Object)null)
        {
            this._rigidbody = this.GetComponentInParent<Rigidbody2D>();
        }
        Quaternion quaternion = Quaternion.identity;
        if(this._rigidbody.velocity != Vector2.zero)
        {
            if((UnityEngine.Object)this._sprite != (UnityEngine.Object)null && this._inverseRotationWhenOpposed)
            {
                if((double)Vector2.Dot(this._rigidbody.velocity, this._baseDirection) < 0.0)
                {
                    quaternion = Quaternion.FromToRotation((Vector3) (-this._baseDirection), (Vector3) this._rigidbody.velocity);
                    if(this._flipWhenDirectionOpposed)
                    {
                        this._sprite.FlipX = true;
                    }
                }
                else
                {
                    quaternion = Quaternion.FromToRotation((Vector3) this._baseDirection, (Vector3) this._rigidbody.velocity);
                    if(this._flipWhenDirectionOpposed)
                    {
                        this._sprite.FlipX = false;
                    }
                }
            }
            else
            {
                quaternion = Quaternion.FromToRotation((Vector3) this._baseDirection, (Vector3) this._rigidbody.velocity);
            }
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
        if((UnityEngine.Object)this._sprite != (UnityEngine.Object)null && this._onlyRotateSprite)
        {
            this._sprite.transform.rotation = Quaternion.identity;
        }
        else
        {
            if(!((UnityEngine.Object)this._rigidbody != (UnityEngine.Object)null))
            {
                return;
            }
            this._rigidbody.transform.rotation = Quaternion.identity;
        }
    }
}
