// Hands the player's attention to one IAttentionSeeker at a time, the highest priority first (first come among equals).
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class AttentionManager : MonoBehaviour
{
    public enum SeekerType
    {
        Celebration
    }

    public enum Priority
    {
        /// <summary>
        /// Only the order of these values matters, since they are compared with &gt;.
        /// </summary>
        LOW = 0,
        MEDIUM = 10,
        HIGH = 20
    }

    /// <summary>
    /// Waiting seekers, in arrival order.
    /// </summary>
    private readonly List<IAttentionSeeker> _queue = new List<IAttentionSeeker>();
    private IAttentionSeeker _current;

    private void Awake()
    {
        // Registers as the global instance. OnDestroy clears it only when it still points here.
        GameUtil.AttentionManager = this;
    }

    private void OnDestroy()
    {
        if (GameUtil.AttentionManager == this)
        {
            GameUtil.AttentionManager = null;
        }
    }

    public void Enqueue(IAttentionSeeker seeker)
    {
        // Null seekers, the current seeker and seekers already queued are ignored.
        if (seeker != null && seeker != _current && !_queue.Contains(seeker))
        {
            _queue.Add(seeker);
        }
    }

    private void Update()
    {
        // A seeker destroyed by Unity compares equal to null, so the slot is freed without waiting
        // for AttentionFinished.
        if (_current is Object seekerObject && seekerObject == null)
        {
            _current = null;
        }
        if (_current != null || _queue.Count == 0)
        {
            return;
        }
        int best = 0;
        // The strict > keeps the earliest seeker among equal priorities.
        for (int i = 1; i < _queue.Count; i++)
        {
            if (_queue[i].Priority > _queue[best].Priority)
            {
                best = i;
            }
        }
        _current = _queue[best];
        _queue.RemoveAt(best);
        // Subscribes before OnAttentionGiven, so a seeker that finishes at once is still caught.
        _current.AttentionFinished += AttentionFinishedCallback;
        _current.OnAttentionGiven();
    }

    private void AttentionFinishedCallback()
    {
        if (_current != null)
        {
            _current.AttentionFinished -= AttentionFinishedCallback;
            _current = null;
        }
    }
}
