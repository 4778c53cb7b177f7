/*
 * Shows and changes a planted seed's soil dryness, which is read from the grower's
 * PlantingSaveData. Watering plays a clip and drains dryness to 0 over the clip's length, then
 * waits out the rest of the clip before ending. Every frame, Update pulls dryness down toward the
 * rain cap while it rains. It then tints the dirt sprites from a gradient and switches toggle
 * objects against their thresholds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;

public class WaterPlantInteractionResponse : InteractionResponse
{
	[Serializable]
	public struct ToggleThreshold
	{
		/// <summary>
		/// Above this dryness toggleObject is set to enabled; at or below it, the object is set to
		/// the opposite.
		/// </summary>
		[Range(0,1), FormerlySerializedAs("threshold")]
		public float drynessThreshold;
		public bool enabled;
		public GameObject toggleObject;
	}
	

	public List<SpriteRenderer> _dirtSprites = new List<SpriteRenderer>();
	public bool _alphaOnly = true;
	
	public PlantingMinigameGrower _plantMinigameGrower;

	public string _wateringAnimationName;

	public Gradient _colorRange;
	public List<ToggleThreshold> _toggles = new List<ToggleThreshold>();

	protected override void OnInteractionStart()
	{
		tk2dSpriteAnimationClip wateringClip = interactingCharacter._animator.GetClipByName(_wateringAnimationName);
		interactingCharacter._animator.Play(wateringClip);
		// The interaction lasts as long as the clip. For example, 12 frames at 8 fps gives 1.5
		// seconds.
		float interactionTime = wateringClip.frames.Length / wateringClip.fps;
		// Stops any earlier watering, so two drains never run at once.
		StopAllCoroutines();
		StartCoroutine(Water(interactionTime));
	}

	protected override void OnInteractionEnd()
	{
	}

	private IEnumerator Water(float time)
	{
		// The rate is chosen so the starting dryness reaches 0 as time runs out. For example, 0.6
		// over 1.5 seconds drains 0.4 per second.
		float waterSpeed = _plantMinigameGrower.growingSeed.GetDryness(_plantMinigameGrower._dryingTimeMultiplier) / time;
		while (time > 0 && _plantMinigameGrower.growingSeed.GetDryness(_plantMinigameGrower._dryingTimeMultiplier) > 0)
		{
			yield return null;
			// On the last frame dryness is set straight to 0, so frame-time rounding cannot leave
			// a small remainder.
			_plantMinigameGrower.growingSeed.SetDryness(time <= Time.deltaTime ? 0f :
				_plantMinigameGrower.growingSeed.GetDryness(_plantMinigameGrower._dryingTimeMultiplier) - Time.deltaTime * waterSpeed, _plantMinigameGrower._dryingTimeMultiplier);
			time -= Time.deltaTime;
		}
		// Fires even when the soil was already fully wet.
		GameUtil.EventManager.FireEvent(GameEventType.PLANT_WATERED, null);
		// Waits for the rest of the clip, so the interaction does not end before the animation
		// finishes.
		while (time > 0)
		{
			yield return null;
			time -= Time.deltaTime;
		}
		InteractEnd();
	}
	
	private void Update()
	{
		float dryness = _plantMinigameGrower.growingSeed.GetDryness(_plantMinigameGrower._dryingTimeMultiplier);
		if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_EVENT_RAINING))
		{
			if (dryness > GameConst.PLANT_RAIN_MAX_DRYNESS)
			{
				// Moves dryness toward the rain cap by at most 1 per second and never below it.
				_plantMinigameGrower.growingSeed.SetDryness(Mathf.MoveTowards(dryness, GameConst.PLANT_RAIN_MAX_DRYNESS, Time.deltaTime / 1f), _plantMinigameGrower._dryingTimeMultiplier);
				dryness = _plantMinigameGrower.growingSeed.GetDryness(_plantMinigameGrower._dryingTimeMultiplier);
			}
		}
		foreach (var sprite in _dirtSprites)
		{
			if (!_alphaOnly)
			{
				sprite.color = _colorRange.Evaluate(dryness);
			}
			else
			{
				// In alpha-only mode only the gradient's alpha is applied, and each sprite keeps
				// its own colour.
				var evaluate = _colorRange.Evaluate(dryness);
				Color color = sprite.color;
				color.a = evaluate.a;
				sprite.color = color;
			}
		}
		foreach (var toggle in _toggles)
		{
			// With enabled true and a threshold of 0.7, the object shows when dryness is above 0.7
			// and hides at 0.7 or below. SetActive is called only when the state has to change.
			if (toggle.toggleObject.activeSelf != toggle.enabled  && dryness > toggle.drynessThreshold)
			{
				toggle.toggleObject.SetActive(toggle.enabled);
			}
			if (toggle.toggleObject.activeSelf == toggle.enabled && dryness <= toggle.drynessThreshold)
			{
				toggle.toggleObject.SetActive(!toggle.enabled);
			}
		}
	}
}
