/*
 * Milks a cow. Unless the cow is asleep, the character moves to a set position and plays its
 * animation. When that animation finishes, items from a loot table are spawned and the interaction
 * ends. The cow is held in a trade behaviour until its own named clip finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class MilkCowInteractionResponse : InteractionResponse
{
	public string _animation;

	public string _cowAnimation;

	public ItemSpawner _spawner;

	public LootGroupTable _resourceTable;

	public BehaviourManager _behaviourManager;

	public Transform _goToPosition;

	public SpiritInteractionMenuResponse _menuResponse;

	public UnityEvent GotResource;

	private AnimalStateManager _cowState;

	private void Awake()
	{
		_cowState = _behaviourManager.GetComponentInParent<AnimalStateManager>();
	}

	protected override void OnInteractionStart()
	{
		if (_cowState._state.HasStatusFlag(StatusFlag.ANIMAL_SLEEP))
		{
			InteractEnd();
		}
		else
		{
			// Half-second lerp to the milking spot; the rest of the setup waits for the completion
			// callback.
			interactingCharacter._lerp.LERPToLocation(_goToPosition.position, 0.5f, 0f, interactingCharacter._lerp._locationCorrectionAnimation, LerpInCompletedCallback);
		}
	}

	private void LerpInCompletedCallback(bool obj)
	{
		_behaviourManager.RemoveBehaviourFlag(BehaviourFlag.PAY_ATTENTION);
		_behaviourManager.AddBehaviourFlag(BehaviourFlag.TRADE);
		interactingCharacter._animator.AnimationCompleted += AnimationCompletedCallback;
		// The cow handler filters on clip name, because the cow's animator may complete other
		// clips first, and it unsubscribes itself once the milking clip ends.
		_behaviourManager._animator.AnimationCompleted += CowAnimationCompletedCallback;
		if (!string.IsNullOrEmpty(_animation))
		{
			interactingCharacter._animator.Play(_animation);
		}
		interactingCharacter.FaceTowardsPosition(base.transform.position);
	}

	protected override void OnInteractionEnd()
	{
		interactingCharacter._animator.AnimationCompleted -= AnimationCompletedCallback;
		_menuResponse.InteractEnd();
	}

	/// <summary>
	/// Runs on any completed clip of the character, not only _animation, so the first clip that
	/// finishes triggers the reward.
	/// </summary>
	private void AnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		if (GotResource != null)
		{
			GotResource.Invoke();
		}
		foreach (ItemData data in _resourceTable.GetItemDatas())
		{
			_spawner.Spawn(data);
		}
		InteractEnd();
	}

	private void CowAnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		if (arg2.name == _cowAnimation)
		{
			_behaviourManager.RemoveBehaviourFlag(BehaviourFlag.TRADE);
			_behaviourManager._animator.AnimationCompleted -= CowAnimationCompletedCallback;
		}
	}
}
