/*
 * Plays one animation on a grounded character. If _forcePosition is set, it raises the character
 * by _position's local y when that clip starts, with flying on and the body collider off. Airborne
 * characters end at once, and _interactionStarted stays false so OnInteractionEnd skips the undo.
 */
using UnityEngine;

public class PlayAnimationAtPositionInteractionResponse : InteractionResponse
{
	public string _animation;
	public bool _forcePosition;
	public Transform _position;
	
	private bool _interactionStarted;

	protected override void OnInteractionStart()
	{
		_interactionStarted = false;
		if(!interactingCharacter._physicsManager.isGrounded)
		{
			InteractEnd();
			return;
		}

		_interactionStarted = true;
		interactingCharacter._animator.NewAnimationStarted += OnAnimationStarted;

		if (!string.IsNullOrEmpty(_animation))
		{
			interactingCharacter._animator.Play(_animation);
		}
	}
	
	private void OnAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Example: character at y 2 with _position local y 0.5 is moved to 2.5. Each start of this
		// clip adds the offset again.
		if(clip.name == _animation && _forcePosition)
		{
			interactingCharacter._physicsManager.isFlying = true;
			interactingCharacter._physicsManager._bodyCollider.enabled = false;
			interactingCharacter.transform.position = new Vector2(interactingCharacter.transform.position.x,
				interactingCharacter.transform.position.y + _position.localPosition.y);
		}
	}

	protected override void OnInteractionEnd()
	{
		if(_interactionStarted)
		{
			interactingCharacter._physicsManager.isFlying = false;
			interactingCharacter._physicsManager._bodyCollider.enabled = true;
			interactingCharacter._animator.NewAnimationStarted -= OnAnimationStarted;
		}
	}
}
