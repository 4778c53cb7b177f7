/*
 * Counts occurrences of any of the configured game event types toward a target count.
 * InitiateInternal subscribes OnGameEvent once per listed type, and TerminateInternal walks the
 * same list to unsubscribe, so the list should stay the same between the two calls. Each
 * qualifying event adds one to currentCount and raises a progress notification. EvaluateQuest and
 * the achievement getters read that counter, and it is the only value saved and loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameEventQuest : BaseQuest
{
    #region ClassSpecific
    [System.Serializable]
    public class TravelQuestSetup
    {
        /// <summary>
        /// Every type listed here is routed to the same OnGameEvent handler, so the handler cannot
        /// tell which listed type it received.
        /// </summary>
        public List<GameEventType> gameEvents = new List<GameEventType>();
        /// <summary>
        /// When set, only events whose params are GenericGameEventParams with an info string
        /// exactly equal to this value count. The comparison is ordinal and case-sensitive.
        /// </summary>
        [Tooltip("Leave empty if the info does not matter")]
        public string requiredInfo;
        public int count = 1;
        /// <summary>
        /// Unity does not serialize this field, so runtime progress comes back only through
        /// LoadProgress.
        /// </summary>
        [System.NonSerialized]
        public int currentCount = 0;
    }

    public TravelQuestSetup _questSetup = new TravelQuestSetup();

    #endregion

    protected override void InitiateInternal()
    {
        for (int i = 0; i < _questSetup.gameEvents.Count; ++i)
        {
            GameUtil.EventManager.SubscribeToEvent(_questSetup.gameEvents[i], OnGameEvent);
        }
    }
    protected override void TerminateInternal()
    {
        for (int i = 0; i < _questSetup.gameEvents.Count; ++i)
        {
            GameUtil.EventManager.UnsubscribeToEvent(_questSetup.gameEvents[i], OnGameEvent);
        }
    }

    public override int GetAchievementCurrent()
    {
        return _questSetup.currentCount;
    }
    public override int GetAchievementMax()
    {
        return _questSetup.count;
    }

    /// <summary>
    /// With a count of zero or less, the quest is complete before any event arrives.
    /// </summary>
    public override bool EvaluateQuest()
    {
        return _questSetup.currentCount >= _questSetup.count;
    }
    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize(_questSetup.currentCount);
    }
    /// <summary>
    /// A null progress buffer means nothing was saved, so the counter restarts at zero.
    /// </summary>
    public override void LoadProgress(byte[] progress)
    {
        if (progress != null)
        {
            _questSetup.currentCount = DataSerializer.Deserialize<int>(progress);
        }
        else
        {
            _questSetup.currentCount = 0;
        }
    }

    #region EventCallbacks

    private void OnGameEvent(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (string.IsNullOrEmpty(_questSetup.requiredInfo))
        {
            _questSetup.currentCount++;
            NotifyQuestProgressChanged();
        }
        else
        {
            GenericGameEventParams genericParams = eventParams as GenericGameEventParams;
            // Params of another type, or a different info string, are dropped without a
            // notification.
            if (genericParams != null && genericParams.info == _questSetup.requiredInfo)
            {
                ++_questSetup.currentCount;
                NotifyQuestProgressChanged();
            }
        }
    }

    #endregion

    public override string GetProgressText()
    {
        // Text appears only for multi-step targets: count 3 with currentCount 1 gives "1/3", while
        // count 1 gives an empty string.
        if (_questSetup.count > 1)
        {
            string text = _questSetup.currentCount.ToString() + "/" + _questSetup.count.ToString();
            return text;
        }
        return "";
    }
}
