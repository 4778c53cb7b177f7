/// <summary>
/// Turns game events into activity log messages built from prefabs and handed to the inherited
/// DisplayMessage. Awake registers the instance in GameUtil. Start hooks currency changes and the
/// quest started and completed celebration events, and OnDestroy unhooks them. Item pickups are
/// merged: each ItemData has one live message in a dictionary until that message's Expired event
/// removes it, so repeated pickups raise the shown count instead of adding entries. Currency gains
/// share one reused glim message, which is brought back as a fresh entry after it has gone
/// inactive.
/// </summary>
public class CylevoActivityLog : ActivityLog
{
    public ItemCollectActivityMessage _itemCollectMessagePrefab;

    public QuestStatusActivityMessage _questStatusMessagePrefab;

    public GlimCollectActivityMessage _glimCollectMessagePrefab;

    public ActivityLogMessage _debugMessagePrefab;

    /// <summary>
    /// Maps each item to its live message. An entry is added on the first pickup and removed only
    /// by MessageExpiredCallback.
    /// </summary>
    private System.Collections.Generic.Dictionary<ItemData, ItemCollectActivityMessage> _activeItemMessages = new System.Collections.Generic.Dictionary<ItemData, ItemCollectActivityMessage>();

    /// <summary>
    /// Shared message for all currency gains, created on first use and reused afterwards.
    /// </summary>
    private GlimCollectActivityMessage _activeGlimMessage;

    private void Awake()
    {
        GameUtil.ActivityLog = this;
    }

    private void Start()
    {
        GameUtil.CurrencyManager.CurrencyChanged += new CurrencyManager.CurrencyChangedHandler(this.SentCurrencyChangedMessage);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.QUEST_STARTED_CELEBRATION, this.QuestCelebrationCallback);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.QUEST_COMPLETED_CELEBRATION, this.QuestCelebrationCallback);
    }

    private void OnDestroy()
    {
        GameUtil.CurrencyManager.CurrencyChanged -= new CurrencyManager.CurrencyChangedHandler(this.SentCurrencyChangedMessage);
        // Unity's object truth test is false for a destroyed manager, so unsubscribing is skipped
        // when the event manager is already gone during teardown.
        if (GameUtil.EventManager)
        {
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.QUEST_STARTED_CELEBRATION, this.QuestCelebrationCallback);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.QUEST_COMPLETED_CELEBRATION, this.QuestCelebrationCallback);
        }
    }

    /// <summary>
    /// One handler serves both celebration events: the started type goes to QuestStartedCallback
    /// and any other type to QuestCompletedCallback.
    /// </summary>
    private void QuestCelebrationCallback(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (gameEventType == GameEventType.QUEST_STARTED_CELEBRATION)
        {
            this.QuestStartedCallback(eventParams);
            return;
        }
        this.QuestCompletedCallback(eventParams);
    }

    public void SentCurrencyChangedMessage(int quantity)
    {
        this.SendGlimCollectMessage(quantity, false);
    }

    public void DebugDisplayMessage(string text)
    {
        // Debug messages are a new instance on every call and are never merged.
        ActivityLogMessage activityLogMessage = UnityEngine.Object.Instantiate<ActivityLogMessage>(this._debugMessagePrefab);
        activityLogMessage.GetComponentInChildren<TMPro.TMP_Text>(true).text = text;
        this.DisplayMessage(activityLogMessage);
    }

    public void SendGlimCollectMessage(int quantity, bool includeNegativeValues = false)
    {
        // Zero always exits here, and negative values exit unless includeNegativeValues is set.
        // For example, -5 with the default false returns, -5 with true goes on to display, and 10
        // displays either way.
        if (quantity <= 0 && (!includeNegativeValues || quantity >= 0))
        {
            return;
        }
        // First call: the shared message is created, filled and shown.
        if (this._activeGlimMessage == null)
        {
            this._activeGlimMessage = UnityEngine.Object.Instantiate<GlimCollectActivityMessage>(this._glimCollectMessagePrefab);
            this._activeGlimMessage.SetDisplay(quantity);
            this.DisplayMessage(this._activeGlimMessage);
            return;
        }
        this._activeGlimMessage.SetDisplay(quantity);
        // If the message is still visible it only stays on screen longer. Otherwise it was
        // deactivated, so its count is reset and it is shown again as a new entry.
        if (this._activeGlimMessage.gameObject.activeSelf)
        {
            this._activeGlimMessage.RefreshExpiry();
            return;
        }
        this._activeGlimMessage.ResetCount();
        this._activeGlimMessage.gameObject.SetActive(true);
        this.DisplayMessage(this._activeGlimMessage);
    }

    public void SendItemCollectMessage(ItemData item, int quantity = 1)
    {
        if (item.hideLogMessage)
        {
            return;
        }
        // A live message for this item takes the new pickup. A shown count of 2 plus a quantity of
        // 3 is redisplayed as 5, and its expiry restarts.
        if (this._activeItemMessages.ContainsKey(item))
        {
            ItemCollectActivityMessage activeMessage = this._activeItemMessages[item];
            activeMessage.SetDisplay(item, activeMessage.currentCount + quantity);
            activeMessage.RefreshExpiry();
            return;
        }
        ItemCollectActivityMessage newMessage = UnityEngine.Object.Instantiate<ItemCollectActivityMessage>(this._itemCollectMessagePrefab);
        newMessage.SetDisplay(item, quantity);
        // This subscription lets the dictionary entry be dropped when the message expires, so the
        // next pickup of the item creates a new message.
        newMessage.Expired += new System.Action<ActivityLogMessage>(this.MessageExpiredCallback);
        this._activeItemMessages[item] = newMessage;
        this.DisplayMessage(newMessage);
    }

    private void QuestStartedCallback(IGameEventParams eventParams)
    {
        BaseQuest quest = (eventParams as QuestGameEventParams).quest;
        // A null quest shows no message.
        if (quest == null)
        {
            return;
        }
        QuestStatusActivityMessage questStatusActivityMessage = UnityEngine.Object.Instantiate<QuestStatusActivityMessage>(this._questStatusMessagePrefab);
        questStatusActivityMessage.SetDisplay(QuestStatusActivityMessage.MessageType.STARTED, quest);
        this.DisplayMessage(questStatusActivityMessage);
    }

    private void QuestProgressCallback(IGameEventParams eventParams)
    {
        BaseQuest quest = (eventParams as QuestGameEventParams).quest;
        if (quest == null)
        {
            return;
        }
        QuestStatusActivityMessage questStatusActivityMessage = UnityEngine.Object.Instantiate<QuestStatusActivityMessage>(this._questStatusMessagePrefab);
        questStatusActivityMessage.SetDisplay(QuestStatusActivityMessage.MessageType.PROGRESS, quest);
        this.DisplayMessage(questStatusActivityMessage);
    }

    private void QuestCompletedCallback(IGameEventParams eventParams)
    {
        BaseQuest quest = (eventParams as QuestGameEventParams).quest;
        if (quest == null)
        {
            return;
        }
        QuestStatusActivityMessage questStatusActivityMessage = UnityEngine.Object.Instantiate<QuestStatusActivityMessage>(this._questStatusMessagePrefab);
        questStatusActivityMessage.SetDisplay(QuestStatusActivityMessage.MessageType.COMPLETED, quest);
        this.DisplayMessage(questStatusActivityMessage);
    }

    /// <summary>
    /// Only item messages subscribe to Expired, so msg is handled as an ItemCollectActivityMessage.
    /// Its currentlyDisplaying item is the dictionary key to remove, and the handler then unhooks
    /// itself.
    /// </summary>
    private void MessageExpiredCallback(ActivityLogMessage msg)
    {
        ItemCollectActivityMessage itemCollectActivityMessage = msg as ItemCollectActivityMessage;
        this._activeItemMessages.Remove(itemCollectActivityMessage.currentlyDisplaying);
        msg.Expired -= new System.Action<ActivityLogMessage>(this.MessageExpiredCallback);
    }
}
