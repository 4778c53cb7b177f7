// A message of the activity log: shown for _displayDuration, then expires, fades out and is removed.
using System;
using UnityEngine;

public class ActivityLogMessage : MonoBehaviour
{
    public float _displayDuration = 4f;
    public float _fadeOutDuration = 0.5f;

    public event Action<ActivityLogMessage> Expired;
    public event Action<ActivityLogMessage> Removed;

    /// <summary>
    /// Seconds since Display or the last RefreshExpiry; it advances only while the message is
    /// displayed.
    /// </summary>
    private float _timer;

    public bool displayed { get; private set; }
    public bool expired { get; private set; }

    public void Display()
    {
        displayed = true;
        RefreshExpiry();
    }

    /// <summary>
    /// Restarts the countdown and clears expired, so Expired can fire again later.
    /// </summary>
    public void RefreshExpiry()
    {
        _timer = 0f;
        expired = false;
    }

    public void Expire()
    {
        if (expired)
        {
            return;
        }
        expired = true;
        // An early Expire jumps the timer to the end of the display time. With a 4 s display, a
        // 0.5 s fade and 1 s elapsed, the timer becomes 4 and removal comes 0.5 s later.
        _timer = Mathf.Max(_timer, _displayDuration);
        Expired?.Invoke(this);
    }

    private void Update()
    {
        if (!displayed)
        {
            return;
        }
        _timer += Time.deltaTime;
        if (!expired && _timer >= _displayDuration)
        {
            Expire();
        }
        if (expired && displayed && _timer >= _displayDuration + _fadeOutDuration)
        {
            // Cleared first, so removal happens only once even if OnRemoved keeps the object
            // alive.
            displayed = false;
            Removed?.Invoke(this);
            OnRemoved();
        }
    }

    protected virtual void OnRemoved()
    {
        Destroy(gameObject);
    }
}
