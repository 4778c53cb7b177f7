/*
 * While a character performs this interaction, _growthModifier is added to the grower's growing
 * seed and the water icon is hidden. OnInteractionEnd reverses both and removes the event and
 * animation handlers. The interaction ends when the InInteraction timer runs out or when
 * _stopActivityEvent fires. Both paths go through EndInteraction, which either finishes at once or
 * plays _outAnimation and waits for OnAnimationCompleted.
 */
using System.Collections;
using UnityEngine;

public class GrowthModifierInteractionResponse : InteractionResponse
{
    public PlantingMinigameGrower _grower;
    public GameObject _waterIcon;
    public string _animation;
    public string _outAnimation;
    public float _timeToStayInInteraction;
    public GameEventType _stopActivityEvent;
    public PlantingGrowthModifier _growthModifier;
    public PlantAnimation _plantProgressSpriteAnimationParams;
    public PlantAnimation _earthPlantAnimationParams;

    protected override void OnInteractionStart()
    {
        GameUtil.EventManager.SubscribeToEvent(_stopActivityEvent, StopActivity);
        interactingCharacter._animator.AnimationCompleted += OnAnimationCompleted;
        interactingCharacter._animator.Play(_animation);

        _waterIcon.SetActive(false);
        _grower.growingSeed.AddGrowthModifier(_growthModifier);
        StartCoroutine(InInteraction(_timeToStayInInteraction));
        StartCoroutine(PlayerMusicBehaviour.AnimatePlants(_grower._progressSpriteRenderers, _plantProgressSpriteAnimationParams, 0f));
        StartCoroutine(PlayerMusicBehaviour.AnimatePlants(_grower._animateWithMusic, _earthPlantAnimationParams, 0.3f));
    }

    private void StopActivity(GameEventType gameEvent, IGameEventParams eventParams)
    {
        CooldownAgendaCondition cooldownAgendaCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
        if (cooldownAgendaCondition != null)
        {
            cooldownAgendaCondition.UpdateCondition();
        }
        EndInteraction();
    }

    /// <summary>
    /// Counts down by frame time, so 2 seconds at 60 frames per second takes about 120 frames. A
    /// time of zero or less skips the loop and ends on the coroutine's first step, still inside
    /// OnInteractionStart.
    /// </summary>
    private IEnumerator InInteraction(float time)
    {
        while (time > 0)
        {
            yield return null;
            time -= Time.deltaTime;
        }

        EndInteraction();
    }

    private void EndInteraction()
    {
        if (!string.IsNullOrEmpty(_outAnimation))
        {
            interactingCharacter._animator.Play(_outAnimation);
        }
        else
        {
            InteractEnd();
        }
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Only the end of the out animation finishes the interaction; the end of _animation is
        // ignored.
        if (clip.name == _outAnimation)
        {
            InteractEnd();
        }
    }

    protected override void OnInteractionEnd()
    {
        _waterIcon.SetActive(true);
        _grower.growingSeed.RemoveGrowthModifier(_growthModifier);
        StopAllCoroutines();
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompleted;
        GameUtil.EventManager.UnsubscribeToEvent(_stopActivityEvent, StopActivity);
        
    }
}
