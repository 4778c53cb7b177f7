/*
 * Plays the animation named by _idleActionName, which ChangeIdleActionName can swap at runtime;
 * AutomaticAnimation returns false.
 */
using UnityEngine;

public class IdleActionAgendaEntry : BaseAgendaEntry
{
    public string _idleActionName;

    protected virtual bool AutomaticAnimation()
    {
        return false;
    }

    public override string GetAnimationName()
    {
        return _idleActionName;
    }

    public void ChangeIdleActionName(string newName)
    {
        _idleActionName = newName;
    }
}
