// Agenda condition that fails for a cooldown after UpdateCondition is called (e.g. when an interaction of the entry ends).
using UnityEngine;

public class CooldownAgendaCondition : MonoBehaviour, IAgendaCondition
{
    public float _cooldown = 10;

    private bool _onCooldown;
    private float _cooldownStarted;

    public bool IsConditionMet(Agenda agenda)
    {
        return !_onCooldown || GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - _cooldownStarted >= _cooldown;
    }

    public void UpdateCondition()
    {
        _onCooldown = true;
        _cooldownStarted = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
    }
}
