/*
 * Expands an everlight area by growing the body capsule collider and a circle sprite each execute
 * step until a side passes _everlightMaxExpandSize. The collider and sprite then shrink back, and
 * the behaviour ends once the height returns to its starting size, which resets the collider, the
 * sprite scale and the state. Starting requires the expand input and an available everlight
 * cooldown, which it stamps.
 */
using UnityEngine;

public class PlayerExpandEverlightBehaviour : BaseBehaviour
{
	public CapsuleCollider2D _bodyCollider;
	public SpriteRenderer _tempCircleSprite;

	public float _everlightMaxExpandSize = 18;
	float _colliderGrowthRate = 1f;

	private EverlightCooldown _everlightCooldown;

	private Vector2 _originalColliderSize;

	private bool _hasHitMaxExpandValue;

	private Vector2 _tempCircleSpriteOriginalScale;

	protected override void Awake()
	{
		base.Awake();
		_everlightCooldown = _objectRoot.GetComponentInChildren<EverlightCooldown>();
		_tempCircleSpriteOriginalScale = _tempCircleSprite.transform.localScale;
		_tempCircleSprite.gameObject.SetActive(false);
	}

	protected override void ExecuteInternal()
	{
		// Growth is one unit per step: from a starting size of 2 with a maximum of 18, the
		// collider grows for 17 steps to 19 and then shrinks by one per step.
		if (_bodyCollider.size.x <= _everlightMaxExpandSize && _bodyCollider.size.y <= _everlightMaxExpandSize && !_hasHitMaxExpandValue)
		{
			_bodyCollider.size = new Vector2(_bodyCollider.size.x + _colliderGrowthRate, _bodyCollider.size.y + _colliderGrowthRate);
			_tempCircleSprite.transform.localScale = new Vector2(_tempCircleSprite.transform.lossyScale.x + 0.1f, _tempCircleSprite.transform.lossyScale.y + 0.1f);
		}
		else
		{
			// The flag keeps the shrinking going even after the size drops back under the limit.
			_hasHitMaxExpandValue = true;
			_bodyCollider.size = new Vector2(_bodyCollider.size.x - _colliderGrowthRate, _bodyCollider.size.y - _colliderGrowthRate);
			_tempCircleSprite.transform.localScale = new Vector2(_tempCircleSprite.transform.lossyScale.x - 0.1f, _tempCircleSprite.transform.lossyScale.y - 0.1f);
			if (_bodyCollider.size.y <= _originalColliderSize.y)
				Terminate();
		}
	}

	protected override void InitiateInternal()
	{
		_tempCircleSprite.gameObject.SetActive(true);
		_everlightCooldown.LastActivationTime = Time.time;
		_originalColliderSize = _bodyCollider.size;
	}

	protected override void TerminateInternal()
	{
		_tempCircleSprite.gameObject.SetActive(false);
		_tempCircleSprite.transform.localScale = _tempCircleSpriteOriginalScale;
		_hasHitMaxExpandValue = false;
		_bodyCollider.size = _originalColliderSize;
	}

	public override bool CanExecute()
	{
		if (this.controller.GetActionStart(InputType.EXPAND_EVERLIGHT) && _everlightCooldown.CanUseEverlight())
			return true;
		return false;
	}
}
