/*
 * Lets a sheep eat a crop growing in a planter. If the seed is an edible crop, the sheep plays an
 * eat animation chosen by whether it has fur. On the animation's EndEat event, the sheep is fed
 * the seed and the seed is removed from the planter's inventory. A non-edible crop deactivates the
 * interaction object instead.
 */
using UnityEngine;

public class SheepEatPlantInteractionResponse : InteractionResponse
{
	public string _eatFurAnimation;

	public string _eatAnimation;

	public PlantingMinigameGrower _grower;

	private ItemData _seed;

	private int maxdex;

	private string _animation;

	protected override void OnInteractionStart()
	{
		// The interacting character must be an animal, and the planter must have a growing seed;
		// anything else falls through to the checks below and ends the interaction.
		AnimalStateManager component2 = this.interactingCharacter.GetComponent<AnimalStateManager>();
		if (component2 != null && _grower.growingSeed != null)
		{
			PlantingMinigameData plantingData = _grower.growingSeed.plantingData;
			ItemData fromItem = _grower.growingSeed.fromItem;
			if (plantingData != null && fromItem.properties.Contains(ItemProperty.EDIBLE_CROP))
			{
				if (component2._resourceState == AnimalResourceState.SHEEP_FUR)
				{
					_animation = _eatFurAnimation;
				}
				else if (component2._resourceState == AnimalResourceState.SHEEP_SHEARED)
				{
					_animation = _eatAnimation;
				}
				PlantingMinigameData plantingData2 = _grower.growingSeed.plantingData;
				// _seed is kept for the event callback, which feeds it to the sheep and removes it
				// from the planter's target inventory.
				_seed = _grower.growingSeed.fromItem;
				this.interactingCharacter._animator.AnimationCompleted += AnimationCompletedCallback;
				this.interactingCharacter._animator.AnimationEventTriggered += AnimationEventCallback;
				this.interactingCharacter._animator.Play(_animation);
				return;
			}
		}
		if (_grower.growingSeed != null)
		{
			PlantingMinigameData plantingData3 = _grower.growingSeed.plantingData;
			ItemData fromItem2 = _grower.growingSeed.fromItem;
			if (plantingData3 != null && !fromItem2.properties.Contains(ItemProperty.EDIBLE_CROP))
			{
				base.interaction.gameObject.SetActive(value: false);
			}
		}
		InteractEnd();
	}

	private void AnimationEventCallback(tk2dSpriteAnimator tkanimator, tk2dSpriteAnimationClip clip, int frame, string eventName)
	{
		// Only the EndEat event, and only while the character still exists, triggers the feed; it
		// also fires the crop-eating game event with the planting type name.
		if (!(eventName == "EndEat") || !interactingCharacter)
		{
			return;
		}
		AnimalStateManager component = interactingCharacter.GetComponent<AnimalStateManager>();
		if (_grower.growingSeed != null)
		{
			PlantingMinigameData plantingData = _grower.growingSeed.plantingData;
			if (plantingData != null)
			{
				GameUtil.EventManager.FireEvent(GameEventType.SHEEP_EATING_CROP, new GenericGameEventParams(plantingData.type.ToString()));
			}
		}
		if (_seed != null)
		{
			component.FeedAnimal(_seed, ItemGiveCategory.FOOD);
			_grower._targetInventory.RemoveItem(_seed);
		}
	}

	/// <summary>
	/// The interaction ends when any clip completes, after which OnInteractionEnd drops both
	/// animator subscriptions.
	/// </summary>
	private void AnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		InteractEnd();
	}

	protected override void OnInteractionEnd()
	{
		interactingCharacter._animator.AnimationCompleted -= AnimationCompletedCallback;
		interactingCharacter._animator.AnimationEventTriggered -= AnimationEventCallback;
	}
}
