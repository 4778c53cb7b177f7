/*
 * A quest node in an xNode graph. Its input ports gather requirement quests and effects. Its
 * output port yields a QuestRequirement on this quest reaching COMPLETE, so wiring it into another
 * quest's requirements makes that quest wait for this one. Subclasses supply evaluation, start and
 * stop hooks, progress saving and description text. Initiate and Terminate wrap those hooks and
 * track _initiated. Status itself is held by QuestManager, which questStatus reads and forces.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

[Node.NodeWidth(360)]
public class BaseQuest : Node, ICategorizable //so it must implement GetCategory method.
{
    /// <summary>
    /// These strings must equal the input field names below, since the port lookups use them.
    /// </summary>
    const string REQUIREMENTS = "requirements";
    const string EFFECTS = "effects";

    #region Graph IO
    /// <summary>
    /// Multiple connections let several quests feed this node's requirements.
    /// </summary>
    [Input(connectionType = ConnectionType.Multiple), SerializeField, HideInInspector] private BaseQuest requirements;
    [Input(connectionType = ConnectionType.Multiple), SerializeField, HideInInspector] private BaseQuestEffect effects;
    [Output, SerializeField, HideInInspector] private BaseQuest self;
    #endregion


    [HideInInspector]
    public string _nameKey;
    public LocalizedString _nameKeyLOC = new LocalizedString("");
    [HideInInspector]
    public string _description;
    public LocalizedString _descriptionLOC = new LocalizedString(string.Empty);
    [HideInInspector]
    public string _flavorText;
    public LocalizedString _flavorTextLOC = new LocalizedString(string.Empty);
    public QuestCelebrationBehaviour _celebrationBehaviour = QuestCelebrationBehaviour.TOAST;
    public bool _doNotCelebrate = false;
    public QuestStatusMessage _overrideCelebrationTemplate;
    
    public Conversation _introduction;
    public Conversation _reminder;
    public Conversation _validation;
    [Tooltip("How the quest behave when progress is made while inactive")]
    public QuestPreCompleteMode _preCompleteMode = QuestPreCompleteMode.COMPLETE;
    public Conversation _skipConversation;
    [HideInInspector]
    public int id;

    [HideInInspector]
    public ActionDelegate<System.Action<BaseQuest>> QuestProgressChanged = new ActionDelegate<System.Action<BaseQuest>>();
    
    private List<QuestRequirement> _requirements;
    private List<ActiveQuestEffect> _questEffects;
    private List<AchievementQuestEffect> _achievementQuestEffects;
    bool _initiated = false;
    private CompositeQuest _parentQuest;
    public CompositeQuest parentQuest
    {
        get
        {
            return _parentQuest;
        }
        set
        {
            _parentQuest = value;
        }
    }

    // Called when starting main graph
    public override void OnCreate()
    {
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void UpdateId()
    {
        _ = name;
    }

    /// <summary>
    /// Implement your own evaluation of the quest's completion
    /// </summary>
    /// <returns></returns>
    public virtual bool EvaluateQuest()
    {
        // Subclasses override this; the base node counts as done at once.
        return true;
    }
    
    public void Clean()
    {
        // Drops the cached port reads so the next getter reads the connections again, for example
        // after the graph is rewired.
        _requirements = null;
        _questEffects = null;
        _achievementQuestEffects = null;
    }
    
    public void Initiate()
    {
        // The hook runs before _initiated turns true, so isInitiated is still false inside
        // InitiateInternal.
        InitiateInternal();
        _initiated = true;
    }

    public void Terminate(bool saveProgress = true)
    {
        TerminateInternal();
        _initiated = false;
        // SaveProgress runs after the hook and the flag reset unless saveProgress is false.
        if (saveProgress)
        {
            SaveProgress();
        }
    }
    
    protected virtual void InitiateInternal()
    {

    }

    protected virtual void TerminateInternal()
    {

    }

    /// <summary>
    /// Null means there is no progress to save.
    /// </summary>
    public virtual byte[] SaveProgress()
    {
        return null;
    }

    public virtual void LoadProgress(byte[] progress)
    {

    }

    public void NotifyQuestProgressChanged()
    {
        if (QuestProgressChanged != null)
        {
            QuestProgressChanged.Invoke(this);
        }
    }

    #region IO
    public string GetQuestDescription(out bool usedTalkFallback, bool isSubQuest = false)
    {
        QuestStatus questStatus = GameUtil.QuestManager.GetQuestStatus(this);
        usedTalkFallback = false;
        // VALIDATION always allows the talk fallback. INTRODUCTION and SKIP_CONVERSATION allow it
        // only for sub-quests.
        bool shouldDisplayTalkingFallback = questStatus == QuestStatus.VALIDATION || (isSubQuest && (questStatus == QuestStatus.INTRODUCTION || questStatus == QuestStatus.SKIP_CONVERSATION));
        string desc = "";
        // ACTIVE shows the parsed description. Fallback states show it only for auto-completed
        // quests.
        if (questStatus == QuestStatus.ACTIVE || (shouldDisplayTalkingFallback && IsAutoCompletedQuest()))
        {
            desc = GameUtil.CylevoTextParser.Parse(GetQuestDescription());
            var progressText = GetProgressText();
            if (progressText != "")
            {
                // A description "X" with progress "P" becomes "X (P)".
                desc = desc + " (" + progressText + ")";
            }
        }
        // The talk text is used only when no description was produced, and usedTalkFallback tells
        // the caller which source was used.
        if (string.IsNullOrEmpty(desc))
        {
            if (shouldDisplayTalkingFallback)
            {
                desc = GameUtil.CylevoTextParser.Parse(GetTalkDescriptionFallback());
                usedTalkFallback = true;
            }
        }
        return desc;
    }
    /// <summary>
    /// Get quest sub-sstep description when quests step description is not enough
    /// </summary>
    /// <returns></returns>
    public virtual string GetQuestDescription()
    {
        return _descriptionLOC;
    }

    /// <summary>
    /// If the quest give achievement, this quest can be used to get progression of the achievement
    /// </summary>
    /// <returns></returns>
    public virtual int GetAchievementCurrent()
    {
        if (!EvaluateQuest())
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// If the quest give achievement, this quest can be used to get progression of the achievement
    /// </summary>
    /// <returns></returns>
    public virtual int GetAchievementMax()
    {
        return 1;
    }

    public float GetAchievementProgress()
    {
        // Example: current 2 and max 5 give 0.4. The float cast avoids integer division, which
        // would give 0. A max of 0 divides by zero.
        return GetAchievementCurrent() / (float)GetAchievementMax();
    }

    /// <summary>
    /// Implement this to return task steps but those appear in the task log at the top of the screen (image of the sheep)
    /// </summary>
    /// <returns></returns>
    public virtual List<string> GetQuestStepsDescription()
    {
        return new List<string>();
    }

    public virtual string GetProgressText()
    {
        return "";
    }

    public bool isSilent
    {
        get
        {
            // An empty localized description makes the quest silent.
            return string.IsNullOrEmpty(_descriptionLOC);
        }
    }

    public bool isSkippable
    {
        get
        {
            return _preCompleteMode == QuestPreCompleteMode.SKIP_SILENTLY || _preCompleteMode == QuestPreCompleteMode.SKIP_WITH_CONVERSATION || _preCompleteMode == QuestPreCompleteMode.TRACKLESS_SKIP_SILENTLY || _preCompleteMode == QuestPreCompleteMode.TRACKLESS_SKIP_WITH_CONVERSATION;
        }
    }

    public QuestStatus questStatus 
    { 
        get 
        { 
            // Outside play mode it reports INACTIVE without asking QuestManager.
            return Application.isPlaying ? GameUtil.QuestManager.GetQuestStatus(this) : QuestStatus.INACTIVE;
        }
        set
        {
            // Forces a change only when the new value differs from the current status.
            if(value != questStatus)
            {
                GameUtil.QuestManager.ForceChangeQuestStatus(this, false, false, value, true);
            }
        }
    }

    public List<QuestRequirement> GetRequirements()
    {
        if (_requirements == null)
        {
            // Collects the values of connected requirement nodes and drops those whose quest is
            // null. The result is cached until Clean.
            QuestRequirement[] questRequirements = GetInputValues(REQUIREMENTS, new QuestRequirement[0] { });
            _requirements = new List<QuestRequirement>();
            for (int i = 0; i < questRequirements.Length; i++)
            {
                if (questRequirements[i].quest != null)
                {
                    _requirements.Add(questRequirements[i]);
                }
            }
        }
        return _requirements;
    }

    public List<ActiveQuestEffect> GetQuestEffects()
    {
        if (_questEffects == null)
        {
            // Reads the shared effects port, removes null entries and caches the list until Clean.
            _questEffects = new List<ActiveQuestEffect>(GetInputValues(EFFECTS, new ActiveQuestEffect[0] { }));
            _questEffects.RemoveAll(p => p == null);
        }
        return _questEffects;
    }

    public List<AchievementQuestEffect> GetAchievementQuestEffects()
    {
        if (_achievementQuestEffects == null)
        {
            _achievementQuestEffects = new List<AchievementQuestEffect>(GetInputValues(EFFECTS, new AchievementQuestEffect[0] { }));
            _achievementQuestEffects.RemoveAll(p => p == null);
        }
        return _achievementQuestEffects;
    }

    public virtual List<QuestRequirement> GetDependencies()
    {
        // Returns a copy, so callers can change it without touching the cached list.
        return new List<QuestRequirement>(GetRequirements());
    }

    public override object GetValue(NodePort port)
    {
        // Every output read gives a fresh requirement for this quest at COMPLETE, whichever port
        // asks.
        return new QuestRequirement(this, QuestStatus.COMPLETE);
    }

    public Category GetCategory()
    {
        if (graph as QuestGraph != null)
        {
            // Null when the node is not in a QuestGraph.
            return (graph as QuestGraph)._category;
        }
        return null;
    }

    public virtual bool IsAutoCompletedQuest()
    {
        // True only when the instance is exactly BaseQuest. Subclasses get false unless they
        // override this.
        if (!this.GetType().IsSubclassOf(typeof(BaseQuest)))
        {
            return true;
        }
        return false;
    }

    public string GetTalkDescriptionFallback()
    {
        if (graph as QuestGraph != null)
        {
            return (graph as QuestGraph)._talkToDescription;
        }
        // Empty when the node is not in a QuestGraph.
        return "";
    }

    public bool isInitiated
    {
        get { return _initiated; }
    }

    #endregion
}
