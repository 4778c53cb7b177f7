/*
 * Holds the character in an idle pose facing the behaviour target for as long as any of the listed
 * behaviour flags is set on the manager. It can start only when at least one listed flag is
 * present and ends once none are. With an empty list it never starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagBehavior : IdleBehaviour
{
    public List<BehaviourFlag> _flags = new List<BehaviourFlag>();
    public bool _canTurn = true;
    public bool _shouldRestartOnInitialize = true;

    protected override void InitiateInternal()
    {
        base.InitiateInternal();
        _direction = (_lastActiveDirection = (_manager.behaviourTarget - _rbProxy.position).normalized);
    }

    protected override void ExecuteInternal()
    {
        base.ExecuteInternal();
        bool hasFlags = true;
        foreach (BehaviourFlag flag in _flags)
        {
            if (_manager.HasBehaviourFlags(flag))
            {
                hasFlags = false;
                break;
            }
        }

        // hasFlags is true here only when none of the listed flags remain set.
        if (hasFlags)
        {
            Terminate();
        }
    }

    public override bool CanTurn()
    {
        return _canTurn && base.CanTurn();
    }

    public override bool CanExecute()
    {
        bool hasFlags = false;
        foreach (BehaviourFlag flag in _flags)
        {
            if (_manager.HasBehaviourFlags(flag))
            {
                hasFlags = true;
                break;
            }
        }
        return base.CanExecute() && hasFlags;
    }
    
    public override bool ShouldRestartOnInitialize()
    {
        return _shouldRestartOnInitialize;
    }
}
