/*
 * Mailbox interaction that hands out documents from a conditional loot table. Each time it is
 * enabled, an hour passes or a quest status changes, it rechecks the table and shows its indicator
 * objects only if some currently possible item is missing from the main inventory. Interacting
 * plays an optional character animation. When the animation finishes, or at once if none is set,
 * it spawns one of each possible item the player lacks, ends the interaction and hides the
 * indicators.
 */
using System.Collections.Generic;
using UnityEngine;

public class MailboxInteractionResponse : InteractionResponse
{
    public string _animation;

    public List<GameObject> _enabledWhenAvailable;

    public ItemSpawner _itemSpawner;
    public ConditionalLootSelectionTable _documentLootTable;

    private void OnEnable()
    {
        CheckDocumentLootTableConditions();

        GameUtil.DayScheduleManager.OnHourElapsed += OnHourElapsed;
        GameUtil.QuestManager.QuestStatusChanged += OnQuestChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // The null checks cover managers that are already gone when this component is disabled.
        if (GameUtil.DayScheduleManager != null)
        {
            GameUtil.DayScheduleManager.OnHourElapsed -= OnHourElapsed;
        }

        if (GameUtil.QuestManager != null)
        {
            GameUtil.QuestManager.QuestStatusChanged -= OnQuestChanged;
        }
    }

    protected override void OnInteractionStart()
    {
        // Subscribed before the early return, so with an animation the spawning happens in
        // AnimationCompletedCallback after the clip ends. OnInteractionEnd removes the
        // subscription.
        interactingCharacter._animator.AnimationCompleted += AnimationCompletedCallback;

        if (!string.IsNullOrEmpty(_animation))
        {
            interactingCharacter._animator.Play(_animation);
            return;
        }

        foreach (ItemData itemData in _documentLootTable.GetAllCurrentlyPossibleItems())
        {
            if (!GameUtil.MainInventory.HasItem(itemData))
            {
                _itemSpawner.Spawn(itemData, 1);
            }
        }
        InteractEnd();
    }

    protected override void OnInteractionEnd()
    {
        interactingCharacter._animator.AnimationCompleted -= AnimationCompletedCallback;

        if (_enabledWhenAvailable.Count > 0)
        {
            foreach (var go in _enabledWhenAvailable)
            {
                go.SetActive(false);
            }
        }
    }

    private void AnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        foreach (ItemData itemData in _documentLootTable.GetAllCurrentlyPossibleItems())
        {
            if (!GameUtil.MainInventory.HasItem(itemData))
            {
                _itemSpawner.Spawn(itemData, 1);
            }
        }
        InteractEnd();
    }

    private void OnHourElapsed(int time)
    {
        CheckDocumentLootTableConditions();
    }

    private void OnQuestChanged(BaseQuest quest, QuestStatus status)
    {
        CheckDocumentLootTableConditions();
    }

    /// <summary>
    /// Hides the indicators first, then shows them again if at least one possible item is missing
    /// from the inventory. If the table has no possible items at all, the indicators keep their
    /// current state.
    /// </summary>
    private void CheckDocumentLootTableConditions()
    {
        if (_documentLootTable.HasCurrentlyPossibleItems())
        {
            if (_enabledWhenAvailable.Count > 0)
            {
                foreach (var go in _enabledWhenAvailable)
                {
                    go.SetActive(false);
                }
            }

            foreach (ItemData itemData in _documentLootTable.GetAllCurrentlyPossibleItems())
            {
                if (!GameUtil.MainInventory.HasItem(itemData))
                {
                    if (_enabledWhenAvailable.Count > 0)
                    {
                        foreach (var go in _enabledWhenAvailable)
                        {
                            go.SetActive(true);
                        }
                    }

                    break;
                }
            }
        }
    }

}
