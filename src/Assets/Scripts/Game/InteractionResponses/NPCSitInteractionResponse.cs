/*
 * Makes a character sit on a seat. On start it takes over the character's animation, plays an
 * optional in-animation, shows a front sprite and adds a SortingGroup so the character draws on a
 * chosen layer. It can also slide the character vertically onto the seat. Leaving goes through
 * EndInteraction, which plays the out-animation if one is set. AnimationCompleted then returns
 * animation control and calls InteractEnd, and OnInteractionEnd removes the sorting group, the
 * front sprite and the event subscriptions. The STOP_SITTING_ON_CHAIR game event also routes into
 * EndInteraction, and _playedOutAnimation tells OnInteractionEnd whether the out-animation still
 * has to play.
 */
using System.Collections;
using UnityEngine;
using Rewired;
using UnityEngine.Rendering;

public class NPCSitInteractionResponse : InteractionResponse
{
	public string _inAnimation;
	public string _sitAnimation;
	public string _outAnimation;
	public GameObject _frontSprite;
	public Transform _buttPosition;
	public bool _forceSitPosition = true;
	public float _yOffsetToAdd = 0f;
	public string _sortingLayer = "Midground_Behind_Cylevo";
	public int _orderInLayer = 0;
	/// <summary>
	/// Vertical gap in world units under which TranslateIn stops stepping and snaps the character
	/// to the target.
	/// </summary>
	private float _minDistance = 0.2f;
	private bool _hasCancelled;

	private SortingGroup _sortingGroup;
	private BehaviourManager _behaviourManager;
	/// <summary>
	/// Set by AnimationCompleted once the out-animation clip has finished, and reset at each start.
	/// </summary>
	private bool _playedOutAnimation;

	protected override void OnInteractionStart()
	{
		_playedOutAnimation = false;
		_behaviourManager = interactingCharacter._behaviourManager;
		// Control is handed back in AnimationCompleted after the out-animation finishes, not in
		// OnInteractionEnd.
		_behaviourManager.TakeControlOfAnimation();

		GameUtil.EventManager.SubscribeToEvent(GameEventType.STOP_SITTING_ON_CHAIR, StopActivity);
		interactingCharacter._animator.AnimationCompleted += AnimationCompleted;
		_hasCancelled = false;

		if (!string.IsNullOrEmpty(_inAnimation))
		{
			interactingCharacter._animator.Play(_inAnimation);
		}

		if (_frontSprite != null)
		{
			_frontSprite.SetActive(true);
		}

		// A new SortingGroup is added for each interaction and destroyed again by InteractCancel
		// or OnInteractionEnd.
		_sortingGroup = interactingCharacter.gameObject.AddComponent<SortingGroup>();
		_sortingGroup.sortingLayerName = _sortingLayer;
		_sortingGroup.sortingOrder = _orderInLayer;

		// Only y changes and x is kept. Example: character at (3, 1), _buttPosition at y 2.5,
		// _yOffsetToAdd 0.1 gives a target of (3, 2.6).
		if (_forceSitPosition)
		{
			interactingCharacter._physicsManager.isFlying = true;
			Vector2 newPos = new Vector2(interactingCharacter.transform.position.x,
				_buttPosition.position.y + _yOffsetToAdd);
			// _sitAnimation is passed along, but TranslateIn plays it only when no _inAnimation is
			// set; otherwise AnimationCompleted starts it after the in-animation ends.
			StartCoroutine(TranslateIn(newPos, _sitAnimation));
		}
	}

	/// <summary>
	/// Handler for STOP_SITTING_ON_CHAIR. It refreshes the cooldown condition on the agenda's
	/// active entry before ending.
	/// </summary>
	void StopActivity(GameEventType gameEvent, IGameEventParams eventParams)
	{
		var cooldownCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
		if (cooldownCondition != null)
		{
			cooldownCondition.UpdateCondition();
		}
		EndInteraction();
	}

	public void EndInteraction()
	{
		if (interactingCharacter != null)
		{
			var cooldownCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
			if (cooldownCondition != null)
			{
				cooldownCondition.UpdateCondition();
			}
		}

		// With an out-animation the interaction is not ended here; it ends when AnimationCompleted
		// sees that clip finish. isFlying is cleared so physics resumes during the clip.
		if (!string.IsNullOrEmpty(_outAnimation))
		{
			interactingCharacter._animator.Play(_outAnimation);
			interactingCharacter._physicsManager.isFlying = false;
		}
		else
		{
			InteractEnd();
		}
	}

	/// <summary>
	/// Handles two chains: the in-animation leads into the sit animation, and the end of the
	/// out-animation finishes the interaction.
	/// </summary>
	void AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (!string.IsNullOrEmpty(_outAnimation) && string.Equals(clip.name, _outAnimation))
		{
			_playedOutAnimation = true;
			if (_behaviourManager != null)
			{
				_behaviourManager.ReturnControlOfAnimation();
			}
			InteractEnd();
			var character = animator.GetComponentInParent<Character>();
			if (character)
			{
				character._controller.enabled = false;
				character._controller.enabled = true;
			}
			// Each start adds this handler, so it is removed here to stop later interactions from
			// stacking duplicate calls.
			character._animator.AnimationCompleted -= AnimationCompleted;
		}
		else if (!string.IsNullOrEmpty(_inAnimation) && string.Equals(clip.name, _inAnimation)
			&& interactingCharacter != null)
		{
			interactingCharacter._animator.Play(_sitAnimation);
		}
	}

	/// <summary>
	/// Steps only y toward the target at _locationCorrectionSpeed per second, once per fixed
	/// update, then snaps both x and y. Example: gap 1.0, speed 2, deltaTime 0.02 gives 0.04 per
	/// step, so about 20 steps until the gap is at most 0.2.
	/// </summary>
	IEnumerator TranslateIn(Vector2 newPosition, string animationAfterTranslation = "")
	{
		while (Mathf.Abs(interactingCharacter.transform.position.y - newPosition.y) > _minDistance)
		{
			var newY = Mathf.MoveTowards(interactingCharacter.transform.position.y, newPosition.y,
				Time.deltaTime * interactingCharacter._lerp._locationCorrectionSpeed);
			interactingCharacter.transform.position = new Vector3(interactingCharacter.transform.position.x,
				newY, interactingCharacter.transform.position.z);
			yield return new WaitForFixedUpdate();
		}
		interactingCharacter.transform.position = new Vector3(newPosition.x, newPosition.y,
			interactingCharacter.transform.position.z);
		if (!string.IsNullOrEmpty(animationAfterTranslation) && string.IsNullOrEmpty(_inAnimation))
		{
			interactingCharacter._animator.Play(animationAfterTranslation);
		}
		yield return null;
	}

	public override void InteractCancel()
	{
		// _hasCancelled makes the lock and cleanup run once per interaction even if cancel is
		// called repeatedly.
		if (_cancelable && !_hasCancelled)
		{
			_hasCancelled = true;
			Lock();
			if (_frontSprite != null)
			{
				_frontSprite.SetActive(false);
			}
			Destroy(_sortingGroup);
		}
		base.InteractCancel();
	}

	protected override void OnInteractionEnd()
	{
		// If the interaction ends another way, such as a cancel or disable, control is taken and
		// the out-animation is played now. Its subscription stays so AnimationCompleted can still
		// return control when the clip finishes.
		if (!_playedOutAnimation)
		{
			if (_behaviourManager != null)
			{
				_behaviourManager.TakeControlOfAnimation();
			}
			if (interactingCharacter != null && !string.IsNullOrEmpty(_outAnimation))
			{
				interactingCharacter._animator.Play(_outAnimation);
			}
			else
			{
				interactingCharacter._animator.AnimationCompleted -= AnimationCompleted;
			}
		}
		else
		{
			interactingCharacter._animator.AnimationCompleted -= AnimationCompleted;
		}
		if (_sortingGroup != null)
		{
			Destroy(_sortingGroup);
		}
		if (_frontSprite != null)
		{
			_frontSprite.SetActive(false);
		}
		interactingCharacter._physicsManager.isFlying = false;
		interactingCharacter._physicsManager._bodyCollider.enabled = true;
		GameUtil.EventManager.UnsubscribeToEvent(GameEventType.STOP_SITTING_ON_CHAIR, StopActivity);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Disabling the component ends any running interaction.
		InteractEnd();
	}

	/// <summary>
	/// Swaps the sit clip at runtime; it plays immediately only while a character is interacting.
	/// </summary>
	public void ChangeSitAnimation(string newSitAnimation)
	{
		_sitAnimation = newSitAnimation;
		if (!string.IsNullOrEmpty(_sitAnimation) && interactingCharacter != null)
		{
			interactingCharacter._animator.Play(_sitAnimation);
		}
	}
}
