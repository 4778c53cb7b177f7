/*
 * Quest effect that removes one configured game flag through the flag manager.
 */
using UnityEngine;

public class RemoveFlagQuestEffect : ActiveQuestEffect
{
    public GameFlag _flag;

    public override void ApplyEffect()
    {
        GameFlagManager.GetInstance().RemoveFlag(_flag);
    }
}
