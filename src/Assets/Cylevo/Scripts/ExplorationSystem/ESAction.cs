/*
 * A clickable action: a click, when CanDoAction allows it, advances the simulator clock by one
 * unit and stamps the start time. Update then watches the simulator time and, once _actionTime has
 * passed since the stamp, runs the completion hook and returns to idle. Subclasses override
 * CanDoAction and CompleteActionInternal.
 */
using UnityEngine;

public class ESAction : MonoBehaviour
{
    /// <summary>
    /// Negative means idle; any positive value means an action is running and holds its start time.
    /// </summary>
    private float _actionStartTime = -1f;
    public float _actionTime = 0f;
    protected ESSimulator _simulator;
    protected SpriteRenderer _sprite;

    public void Awake()
    {
        _actionStartTime = -1f;
        _simulator = GameObject.FindGameObjectWithTag("ESSimulator").GetComponent<ESSimulator>();
        _sprite = GetComponentInChildren<SpriteRenderer>();
    }

    public void HandleClick()
    {
        if (_actionStartTime <= 0 && CanDoAction())
        {
            Debug.Log(gameObject.name + " Click!");
            _simulator.ManualTimeIncrease(1f);
            _actionStartTime = _simulator.time;
        }
    }

    public void Update()
    {
        _sprite.color = _actionStartTime > 0f ? Color.red : Color.white;
        
        if (_actionStartTime > 0f && _simulator.time >= _actionStartTime + _actionTime)
        { 
            CompleteAction();
            _actionStartTime = -1f;
        }
    }

    private void CompleteAction()
    {
        CompleteActionInternal();
        Debug.Log(gameObject.name + " Complete!");
    }

    protected virtual bool CanDoAction()
    {
        return true;
    }

    protected virtual void CompleteActionInternal()
    {
        
    }
}
