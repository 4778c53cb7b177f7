/*
 * Runs a harvest: plays the character's harvest animation and recolors particles from the seed's
 * planting data. On the animation event "HarvestCrops" it plays the particles, spawns the rewards
 * the subclass gathered in OnHarvestBegun, and calls OnHarvestCompleted before firing cut, harvest
 * and crafted events. When the animation completes, the interaction ends and the animator
 * callbacks are removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class BaseHarvestInteractionResponse : InteractionResponse
{
	public string _harvestAnimation;

	public PlantingMinigameGrower _grower;

	public ItemSpawner _spawner;

	public List<ParticleSystem> _particleSystems;

	public UnityEvent PlantCut;

	public ActionDelegate<Action> PlantHarvested = new ActionDelegate<Action>();

	protected List<ItemData> _currentRewards = new List<ItemData>();

	/// <summary>
	/// Last index valid in both the material list and the particle list; -1 when either is empty,
	/// so both loops skip.
	/// </summary>
	private int maxdex;

	private Character _harvestingCharacter;

	protected abstract void OnHarvestBegun();

	protected abstract void OnHarvestCompleted();

	protected override void OnInteractionStart()
	{
		OnHarvestBegun();
		PlantingMinigameData plantingData = _grower.growingSeed.plantingData;
		// Example: 3 materials and 5 particle systems give maxdex 2, so only the first three
		// systems are recolored and played.
		maxdex = Mathf.Min(plantingData.particleMaterials.Count, _particleSystems.Count) - 1;
		for (int i = 0; i <= maxdex; i++)
		{
			_particleSystems[i].GetComponent<ParticleSystemRenderer>().material = plantingData.particleMaterials[i];
		}
		interactingCharacter._animator.AnimationCompleted += AnimationCompletedCallback;
		interactingCharacter._animator.AnimationEventTriggered += AnimationEventCallback;
		interactingCharacter._animator.Play(_harvestAnimation);
		// Kept so the crafted event names the character who started the harvest.
		_harvestingCharacter = interactingCharacter;
	}

	private void AnimationEventCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2, int arg3, string arg4)
	{
		if (!(arg4 != "HarvestCrops"))
		{
			for (int i = 0; i <= maxdex; i++)
			{
				_particleSystems[i].Play();
			}
			_spawner.SpawnGroup(_currentRewards);
			OnHarvestCompleted();
			if (PlantCut != null)
			{
				PlantCut.Invoke();
			}
			PlantHarvested?.Invoke();
			GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(_harvestingCharacter, _currentRewards));
		}
	}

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
