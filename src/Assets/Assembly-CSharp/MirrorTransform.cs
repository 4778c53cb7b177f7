/*
 * Copies the target's world position, world rotation and local scale onto this object every frame,
 * each part switchable. _target must be set before Awake.
 */
using UnityEngine;

public class MirrorTransform : MonoBehaviour
{
  public Transform _target;
  public bool _position = true;
  public bool _rotation = true;
  public bool _scale = true;
  private tk2dSprite _sprite;

  private void Awake()
  {
    this._sprite = this._target.GetComponent<tk2dSprite>();
  }

  private void Update()
  {
    if (this._position)
      this.transform.position = this._target.position;
    if (this._rotation)
      this.transform.rotation = this._target.rotation;
    if (!this._scale)
      return;
    this.transform.localScale = this._target.localScale;
    if (!(this._sprite != null))
      return;
    // Scale is the target's scale times the sprite's own scale per axis: local (2,1,1) with sprite
    // scale (-1,1,1) gives (-2,1,1).
    this.transform.localScale = new Vector3(this.transform.localScale.x * this._sprite.scale.x, this.transform.localScale.y * this._sprite.scale.y, this.transform.localScale.z * this._sprite.scale.z);
  }
}
