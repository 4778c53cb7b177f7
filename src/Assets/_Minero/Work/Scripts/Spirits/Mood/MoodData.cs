using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System;

[Serializable]
public class MoodData 
{
    /// <summary>
    /// Default thresholds run from saddest to happiest. VERY_SAD at -10000 acts as the floor.
    /// </summary>
    public MoodData()
    {
        _moodDefines = new List<MoodDefine>();
        _moodDefines.Add(new MoodDefine(MoodState.MOOD_VERY_SAD, -10000));
        _moodDefines.Add(new MoodDefine(MoodState.MOOD_SAD, -74f));
        _moodDefines.Add(new MoodDefine(MoodState.MOOD_CONTENT, -24f));
        _moodDefines.Add(new MoodDefine(MoodState.MOOD_HAPPY, 25f));
        _moodDefines.Add(new MoodDefine(MoodState.MOOD_ECSTATIC, 75f));

    }
  

    public MoodBuffData _hungryBuff;
    public MoodBuffData _starvingBuff;

    public List<MoodDefine> _moodDefines = new List<MoodDefine>();
    public List<MoodEvent> _moodEvents = new List<MoodEvent>();

    /// <summary>
    /// Returns the entry with the highest threshold at or below mood. Index 0 is the fallback, even
    /// below its own threshold. With defaults, 30 gives HAPPY, -24 gives CONTENT, and -20000 gives
    /// VERY_SAD. An empty list returns null.
    /// </summary>
    public MoodDefine GetMoodDefine(float mood)
    {
        if (_moodDefines.Count == 0)
        {
            return null;
        }

        // Assume 1st one is the default
        MoodDefine closestDefine = _moodDefines[0];

        for (int i = 1; i < _moodDefines.Count; i++)
        {
            // if the threshold is less than the current mood value
            if(_moodDefines[i].threshold <= mood)
            {
                // And if it is more than the cached mood
                if(_moodDefines[i].threshold > closestDefine.threshold)
                {
                    // Change the define
                    closestDefine = _moodDefines[i];
                }
            }
        }

        return closestDefine;
    }

}

[System.Serializable]
public class HugMoodAction
{
    public HugMoodAction(MoodState aState, MoodBuffData aMoodBuff)
    {
        state = aState;
        moodBuff = aMoodBuff;
    }

    public MoodState state = MoodState.MOOD_CONTENT; // Mood state that may activate the hug

    [Tooltip("Moodbuff should have a cooldown time")]
    public MoodBuffData moodBuff;
    [StringConversationQuery]
    public string _acceptHugConversation = "Hug";
    [StringConversationQuery]
    public string _refuseHugConversation = "Hug Refuse";

    public bool alwaysRefuseHug; // Used when need to revent hugging in some situation (For example when given item, hugging is disabled) 
}

[System.Serializable]
public class TalkMoodAction
{

    public TalkMoodAction(MoodState aState, MoodChange aMoodBuff)
    {
        state = aState;
        moodChange = aMoodBuff;
    }

    public MoodState state = MoodState.MOOD_CONTENT; // Mood state that may activate the talk

    [Tooltip("Moodbuff should have a cooldown time")]
    public MoodChange moodChange;

}
