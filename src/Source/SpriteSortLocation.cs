/*
 * Sets this object's z every frame from its world y plus a vertical sort offset, so a lower y
 * gives a smaller z. The offset is the fixed _sortOffset, or, when a named attach point exists on
 * the current tk2d sprite, that point's y scaled by the sprite's scale. The attach point is looked
 * up again whenever the sprite changes, and the component also runs in edit mode.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class SpriteSortLocation : MonoBehaviour
{
	public float _sortOffset;

	public string _offsetAttachPoint;

	public Transform _sortRelativeToObject;

	protected tk2dSprite _sprite;

	protected Vector2 _attachPointOffset;

	public float sortOffset
	{
		get
		{
			// The attach point offset is used only while a current level exists and a sprite was
			// found; otherwise the fixed _sortOffset applies.
			if (_attachPointOffset != Vector2.zero && GameUtil.CurrentLevel != null && _sprite != null)
			{
				// The dot product with up keeps only y: an attach point of (0.2, -0.5) on a sprite
				// scaled (1, 2) gives -1.
				return Vector2.Dot(Vector2.Scale(_attachPointOffset, _sprite.scale), Vector2.up);
			}
			return _sortOffset;
		}
	}

	private void Awake()
	{
		_sprite = GetComponent<tk2dSprite>();
	}

	protected virtual void OnEnable()
	{
		if (_sprite != null)
		{
			_sprite.SpriteChanged += HandleSpriteChanged;
			// Called once right away so the offset matches the sprite already showing before any
			// change event arrives.
			HandleSpriteChanged(_sprite);
		}
	}

	private void OnDisable()
	{
		if (_sprite != null)
		{
			_sprite.SpriteChanged -= HandleSpriteChanged;
		}
	}

	protected virtual void LateUpdate()
	{
		Vector3 pos = base.transform.position;
		Vector2 sortDirection = Vector2.up;
		Vector2 offset = sortOffset * sortDirection;
		offset.Scale(base.transform.lossyScale);
		// Example: y of 3 and an offset of 1 at unit scale give z = 4 / 1000 = 0.004, plus the z
		// of _sortRelativeToObject when one is set.
		pos.z = Vector2.Dot((Vector2)pos + offset, sortDirection) / 1000f;
		if (_sortRelativeToObject != null)
		{
			pos.z += _sortRelativeToObject.position.z;
		}
		base.transform.position = pos;
	}

	protected virtual void HandleSpriteChanged(tk2dBaseSprite spr)
	{
		if (spr != null && _offsetAttachPoint != string.Empty && _sprite.CurrentSprite != null)
		{
			tk2dSpriteDefinition.AttachPoint result = _sprite.CurrentSprite.attachPoints.FirstOrDefault((tk2dSpriteDefinition.AttachPoint a) => a.name == _offsetAttachPoint);
			if (result != null)
			{
				_attachPointOffset = result.position;
			}
			else
			{
				_attachPointOffset = Vector2.zero;
			}
		}
		else
		{
			_attachPointOffset = Vector2.zero;
		}
	}
}
