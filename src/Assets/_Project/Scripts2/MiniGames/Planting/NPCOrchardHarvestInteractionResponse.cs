/*
 * Handles an NPC harvesting an orchard plant. On start, each item from the planting data's yield
 * is added once to the character's inventory. A timer or _stopActivityEvent then ends the
 * interaction, with an optional _outAnimation before InteractEnd. On end, the fruit grower's
 * growStartTime is set to the current time, which restarts its growth clock. Its fruit renderers
 * also get a null sprite, and the harvest response object is hidden.
 */
using System.Collections;
using UnityEngine;

public class NPCOrchardHarvestInteractionResponse : InteractionResponse
{
    public string _animation;
    public string _outAnimation;
    public float _timeToStayInInteraction;
    public FruitGrower _fruitGrower;
    public PlantingMinigameGrower _grower;
    public GameObject _harvestResponse;
    public GameEventType _stopActivityEvent;

    protected override void OnInteractionStart()
    {
        GameUtil.EventManager.SubscribeToEvent(_stopActivityEvent, StopActivity);
        interactingCharacter._animator.AnimationCompleted += OnAnimationCompleted;
        interactingCharacter._animator.Play(_animation);

        // Items are given at the start, so a stop event that cuts the interaction short still
        // leaves the yield in the inventory.
        foreach (var item in _grower.growingSeed.plantingData.yield.GetItemDatas())
        {
            interactingCharacter._inventory.AddItem(item, 1, false);
        }

        StartCoroutine(InInteraction(_timeToStayInInteraction));
    }

    private void StopActivity(GameEventType gameEvent, IGameEventParams eventParams)
    {
        // If the active agenda entry has a cooldown condition, it is updated before the early end.
        CooldownAgendaCondition cooldownAgendaCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
        if (cooldownAgendaCondition != null)
        {
            cooldownAgendaCondition.UpdateCondition();
        }
        EndInteraction();
    }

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
        if (clip.name == _outAnimation)
        {
            InteractEnd();
        }
    }

    protected override void OnInteractionEnd()
    {
        GameUtil.EventManager.UnsubscribeToEvent(_stopActivityEvent, StopActivity);
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompleted;
        _fruitGrower.SetFruitHarvestedTime();
        _fruitGrower.UpdateFruitSprite(null);
        _harvestResponse.SetActive(false);
        StopAllCoroutines();
    }
}
