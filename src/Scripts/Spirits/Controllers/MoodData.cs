using UnityEngine;
using Sirenix.OdinInspector;

/// <summary>
/// Data structure to define mood thresholds
/// </summary>
[System.Serializable]
public class MoodDefine {
    /// <summary>
    /// Pairs a mood state with its threshold. The constructor takes the state first, then the
    /// threshold.
    /// </summary>
    public float threshold;
    public MoodState state = MoodState.MOOD_CONTENT;

    public MoodDefine(MoodState aState, float aThreshold) {
        this.state = aState;
        this.threshold = aThreshold;
    }
}

/// <summary>
/// Data structure to define mood change for specific game events
/// </summary>
[System.Serializable]
public class MoodEvent {
    /// <summary>
    /// Mood change applied when the given game event occurs.
    /// </summary>
    public GameEventType gameEvent;

	public MoodChange moodChange;
}

[System.Serializable]
public class MoodChange
{
    public MoodBuffData moodBuff;
    public MoodChangeType changeType;
}
