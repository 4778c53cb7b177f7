/*
 * Extends FlagQuest so the first number in the quest description can be rewritten. A configured
 * start number replaces that number when it differs. A generic event of the configured type
 * replaces it with the event's info text. That override is kept in ProgressSave together with the
 * flag count, so SaveProgress and LoadProgress carry both across sessions. The event handler
 * raises QuestProgressChanged so listeners can read the new text.
 */
using UnityEngine;

public class ChangeNumberInDescriptionFlagQuest : FlagQuest
{
    public string _startNumberInDescription = "";
    public GameEventType _eventToUpdateDescription;

    [TooltipAttribute("If true, will replace the number in the description by the number provided if they are not equal")]
    public bool _replaceDescriptionWithStartNumberIfDifferent = false;

    /// <summary>
    /// Matches runs of digits; only the first match of a description is ever replaced.
    /// </summary>
    System.Text.RegularExpressions.Regex _findNumberRegex = new System.Text.RegularExpressions.Regex(@"\d+");

    [System.Serializable]
    public class ProgressSave
    {
        public int flagCount;
        public bool overrideDescription;
        public string stringToReplace;

        public ProgressSave()
        {
            flagCount = 0;
            overrideDescription = false;
            stringToReplace = "";
        }
    }
    ProgressSave _progressSave;

    protected override void InitiateInternal()
    {
        GameUtil.EventManager.SubscribeToEvent(_eventToUpdateDescription, NotifyQuestProgressChanged);
        // Base initiation registers the flag listener after the event subscription.
        base.InitiateInternal();
    }

    protected override void TerminateInternal()
    {
        // The null check lets termination still reach base.TerminateInternal when no event manager
        // exists.
        if (GameUtil.EventManager != null)
        {
            GameUtil.EventManager.UnsubscribeToEvent(_eventToUpdateDescription, NotifyQuestProgressChanged);
        }
        base.TerminateInternal();
    }

    /// <summary>
    /// Ignores events without GenericGameEventParams; otherwise the info text becomes a persistent
    /// replacement, so info "7" turns "Find 3 shells" into "Find 7 shells".
    /// </summary>
    public void NotifyQuestProgressChanged(GameEventType gameEvent, IGameEventParams eventParams)
    {
        GenericGameEventParams genericParam = null;
        if (eventParams is GenericGameEventParams)
        {
            genericParam = eventParams as GenericGameEventParams;
        }
        if (genericParam == null)
        {
            return;
        }

        if (_progressSave == null)
        {
            _progressSave = new ProgressSave();
        }
        _progressSave.overrideDescription = true;
        _progressSave.stringToReplace = genericParam.info;

        if (QuestProgressChanged != null)
        {
            // Notifies subscribers directly, passing this quest as the argument.
            ActionDelegateOverride.Invoke(QuestProgressChanged, (BaseQuest)this);
        }
    }
    
    public override string GetQuestDescription()
    {
        string description = base.GetQuestDescription();
        System.Text.RegularExpressions.MatchCollection matches = _findNumberRegex.Matches(description);
        if (matches.Count > 0)
        {
            // A saved override wins over the start number. Without one, start number "5" turns
            // "Catch 3 fish" into "Catch 5 fish", and an existing "5" is left alone. The
            // comparison trims _startNumberInDescription, but the inserted text is the untrimmed
            // value.
            if (_progressSave != null && _progressSave.overrideDescription)
            {
                description = description.Remove(matches[0].Index, matches[0].Length).Insert(matches[0].Index, _progressSave.stringToReplace);
            }
            else if(!string.IsNullOrEmpty(_startNumberInDescription) && !matches[0].ToString().Equals(_startNumberInDescription.Trim()))
            {
                description = description.Remove(matches[0].Index, matches[0].Length).Insert(matches[0].Index, _startNumberInDescription);
            }
        }
        return description;
    }

    public override byte[] SaveProgress()
    {
        if (_progressSave == null)
        {
            _progressSave = new ProgressSave();
        }
        // The flag count is copied into the save just before serializing, so the snapshot matches
        // the live count.
        _progressSave.flagCount = _flagSetup.currentCount;

        return DataSerializer.Serialize(_progressSave);
    }

    public override void LoadProgress(byte[] progress)
    {
        // If deserialization yields null, the state resets to a fresh save with a zero count.
        _progressSave = DataSerializer.Deserialize<ProgressSave>(progress);
        if (_progressSave != null)
        {
            _flagSetup.currentCount = _progressSave.flagCount;
        }
        else
        {
            _progressSave = new ProgressSave();
            _flagSetup.currentCount = 0;
        }
    }
}
