/*
 * Each frame, clips every tk2dClippedSprite under this object to a box collider's bounds by
 * turning how far each sprite sticks out into clip fractions.
 */
using UnityEngine;

public class Tk2dClipSprites : MonoBehaviour {
	public BoxCollider2D _cutoffBoundsCollider;

	private tk2dClippedSprite[] _sprites;

	void LateUpdate() {
		_sprites = GetComponentsInChildren<tk2dClippedSprite>();
		foreach( tk2dClippedSprite sprite in _sprites ) {
			Bounds untrimmedSpriteBounds = sprite.GetUntrimmedBounds();
			untrimmedSpriteBounds.center = sprite.transform.TransformPoint( untrimmedSpriteBounds.center );
			// Extents are scaled by lossy scale on x and y only; rotation is not taken into
			// account.
			untrimmedSpriteBounds.extents = new Vector3( untrimmedSpriteBounds.extents.x * sprite.transform.lossyScale.x , untrimmedSpriteBounds.extents.y * sprite.transform.lossyScale.y , untrimmedSpriteBounds.extents.z );
			
			// Overshoot past the box's top-right and bottom-left corners; the clamps below keep
			// only the parts that lie outside.
			Vector2 topRight = untrimmedSpriteBounds.center + untrimmedSpriteBounds.extents - ( _cutoffBoundsCollider.bounds.center + _cutoffBoundsCollider.bounds.extents );
			Vector2 bottomLeft = untrimmedSpriteBounds.center - untrimmedSpriteBounds.extents - ( _cutoffBoundsCollider.bounds.center - _cutoffBoundsCollider.bounds.extents );
			
			topRight = Vector2.Max( Vector2.zero , topRight );
			bottomLeft = Vector2.Min( Vector2.zero , bottomLeft );
			
			// Dividing by the extents and halving gives a share of the full size; 0.5 outside a
			// sprite with extent 1 clips 0.25, so clipTopRight becomes 0.75.
			Vector2 newTopRight = new Vector2( topRight.x / untrimmedSpriteBounds.extents.x , topRight.y / untrimmedSpriteBounds.extents.y ) * 0.5f;
			Vector2 newBottomLeft = new Vector2( Mathf.Abs( bottomLeft.x / untrimmedSpriteBounds.extents.x ) , Mathf.Abs( bottomLeft.y / untrimmedSpriteBounds.extents.y ) ) * 0.5f ;
			
			sprite.clipTopRight = Vector2.one - newTopRight;
			sprite.clipBottomLeft = newBottomLeft;
		}
	}
}
