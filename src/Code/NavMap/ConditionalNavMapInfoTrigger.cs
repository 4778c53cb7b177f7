/*
 * A map info trigger that is shown only while its event condition evaluates true.
 */
using UnityEngine;

public class ConditionalNavMapInfoTrigger : StandaloneNavMapInfoTrigger
{
    public EventCondition _condition;

    public override bool CanShow()
    {
        return _condition.Evaluate();
    }
}
