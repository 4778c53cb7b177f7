using UnityEngine;
using UnityEngine.Events;

public class EventCounter : MonoBehaviour
{

    /// <summary>
    /// Event invoked when counter reaches the target count
    /// </summary>
    public UnityEvent _eventWhenCounterReached;

    /// <summary>
    /// The count the counter should start at
    /// </summary>
    public int _initialCount = 0;

    /// <summary>
    /// Enable to reset counter on disable
    /// </summary>
    public bool _resetCounterOnDisable = false;

    /// <summary>
    /// The target count we are trying to reach before the event is fired
    /// </summary>
    public int _targetCount = 5;

    /// <summary>
    /// The current count
    /// </summary>
    private int _counter;


    private void OnDisable()
    {
        // Reset counter to initial count
        if (_resetCounterOnDisable)
        {
            // This writes the field directly, bypassing the setter, so the reset never fires the
            // event and unlatches a reached counter.
            _counter = _initialCount;
        }
    }

    private void Awake()
    {
        // Set initial value
        _counter = _initialCount;
    }

    public void IncrementCounter()
    {
        counter++;
    }


    public void DecrementCounter()
    {
        counter--;
    }

    public int counter
    {
        get => _counter;
        // Once the value equals _targetCount, further sets are ignored until OnDisable resets it.
        // For example, starting at 0 with a target of 5, the fifth increment fires and a sixth
        // does nothing. Reaching the target by decrementing also fires.
        set
        {
            if (_counter != _targetCount)
            {
                _counter = value;
           
                // Fire event when counter reaches the target count
                if (_counter == _targetCount)
                {
                    _eventWhenCounterReached.Invoke();
                }
            }
        }
    }

}
