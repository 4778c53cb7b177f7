/*
 * Keeps an integer counter. After every change through any of the four public methods, it tests
 * each rule's comparison against its target and invokes that rule's event on a match. A rule fires
 * on every change where its comparison holds, not only when it first becomes true.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventOnCount : MonoBehaviour
{
    private int _currentCount = 0;

    [System.Serializable]
    public class EventOnCountDefine
    {
        public ComparisonOperator comparison;
        public int target;
        public UnityEvent effect;

        public void Evaluate( int count )
        {
            // The current count is passed first and the rule's target second.
            if ( GameUtil.UseComparisonOperator( count, target, comparison ) )
            {
                effect.Invoke();
            }
        }
    }

    public List<EventOnCountDefine> _events;

    public void Increment()
    {
        // Example: with the counter at 2, Increment evaluates every rule with 3.
        _currentCount++;
        foreach ( EventOnCountDefine evt in _events )
        {
            evt.Evaluate( _currentCount );
        }
    }

    public void Decrement()
    {
        _currentCount--;
        foreach ( EventOnCountDefine evt in _events )
        {
            evt.Evaluate( _currentCount );
        }
    }

    public void SetCount( int newCount )
    {
        // SetCount evaluates the rules even when the value does not change.
        _currentCount = newCount;
        foreach ( EventOnCountDefine evt in _events )
        {
            evt.Evaluate( _currentCount );
        }
    }

    public void AddToCount( int value )
    {
        _currentCount += value;
        foreach ( EventOnCountDefine evt in _events )
        {
            evt.Evaluate( _currentCount );
        }
    }
}
