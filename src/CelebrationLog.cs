/*
 * Turns unlock events for recipes, blueprints, destinations, outfits and upgrade blueprints into
 * celebration messages, and shows them one at a time through the AttentionManager. Each event
 * callback clones the matching message template, fills it, deactivates it and queues it. Update
 * asks the AttentionManager for attention once while messages wait. OnAttentionGiven then shows
 * the next message. That message's Removed event reports the attention finished, which allows the
 * next request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CelebrationLog : ActivityLog, IAttentionSeeker
{
    public AttentionManager.Priority _attentionPriority;

    public RecipeLearnedMessage     _recipeMessageTemplate;
    public BlueprintLearnedMessage  _blueprintMessageTemplate;
    public DestinationLearnedMessage    _destinationMessageTemplate;
    public OutfitLearnedMessage         _outfitLearnedMessageTemplate;
    public ImprovementLearnedMessage _improvementLearnedMessageTemplate;

    /// <summary>
    /// Set while a request is pending or a message is on screen, so Update enqueues this seeker
    /// only once per message.
    /// </summary>
    private bool _awaitingMessage;

    /// <summary>
    /// Messages built from events but not yet shown, in arrival order.
    /// </summary>
    private Queue<ActivityLogMessage>               _messageQueue           = new Queue<ActivityLogMessage>();
    private ActionDelegate<Action>                  _attentionFinished      = new ActionDelegate<Action>();
    private ActionDelegate<Action>                  _attentionGiven         = new ActionDelegate<Action>();
        
    public ActionDelegate<Action>       AttentionFinished   { get { return _attentionFinished; } set { _attentionFinished = value; } }
    public ActionDelegate<Action>       AttentionGiven      { get { return _attentionGiven; } set { _attentionGiven = value; } }
    public int                          Priority            { get { return (int)_attentionPriority; } }
    public AttentionManager.SeekerType  Type                { get { return AttentionManager.SeekerType.Celebration; } }
    

    private void Start()
    {
        // Each callback is subscribed here in Start; OnDestroy removes the same five.
        GameUtil.EventManager.SubscribeToEvent    (GameEventType.RECIPE_UNLOCKED, RecipeUnlockedCallback);
        GameUtil.EventManager.SubscribeToEvent    (GameEventType.BLUEPRINT_UNLOCKED, BlueprintUnlockedCallback);
        GameUtil.EventManager.SubscribeToEvent    (GameEventType.DESTINATION_VISIBLITY_CHANGED, DestinationLearnedCallback);
        GameUtil.EventManager.SubscribeToEvent    (GameEventType.OUTFIT_UNLOCKED, OutfitUnlockedCallback);
        GameUtil.EventManager.SubscribeToEvent    (GameEventType.UPGRADE_BLUEPRINT_UNLOCKED, UpgradeUnlockedCallback);

     }

    void OnDestroy()
    {
        // Unsubscribing is skipped when GameUtil.EventManager is null or destroyed.
        if (GameUtil.EventManager) {
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.RECIPE_UNLOCKED,         RecipeUnlockedCallback);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BLUEPRINT_UNLOCKED,      BlueprintUnlockedCallback);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DESTINATION_VISIBLITY_CHANGED, DestinationLearnedCallback);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.OUTFIT_UNLOCKED,         OutfitUnlockedCallback);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.UPGRADE_BLUEPRINT_UNLOCKED, UpgradeUnlockedCallback);
        }
    }

    void UpgradeUnlockedCallback(GameEventType gameEventType, IGameEventParams e)
    {
        UpgradeBlueprintUnlockedEventParams p = e as UpgradeBlueprintUnlockedEventParams;
        // Events whose parameters are not the expected type are ignored, as in each callback
        // below.
        if (p == null) return;

        var msg = Instantiate(_improvementLearnedMessageTemplate);
        msg.Set(p.data);
        // The clone stays inactive until it is displayed.
        msg.gameObject.SetActive(false);

        _messageQueue.Enqueue(msg);

    }

    void RecipeUnlockedCallback(GameEventType gameEventType, IGameEventParams e)
    {
        RecipeUnlockedEventParams p = e as RecipeUnlockedEventParams;
        if (p == null) return;

        var msg = Instantiate(_recipeMessageTemplate);
        msg.Set(p.data);
        msg.gameObject.SetActive(false);

        _messageQueue.Enqueue(msg);

    }
     
    void BlueprintUnlockedCallback(GameEventType gameEventType, IGameEventParams e)
    {
        BlueprintUnlockedEventParams p = e as BlueprintUnlockedEventParams;
        if (p == null) return;

        var msg = Instantiate(_blueprintMessageTemplate);
        msg.Set(p.data);
        msg.gameObject.SetActive(false);

        _messageQueue.Enqueue(msg); 

    }

    void DestinationLearnedCallback(GameEventType gameEventType, IGameEventParams e)
    {
        DestinationVisiblityGameEventParams p = e as DestinationVisiblityGameEventParams;
        if (p == null) return;
        // Destinations found by exploring are not celebrated, and only a change to HINTED or KNOWN
        // visibility produces a message.
        if (p.byExploration) return;
        if (p.visibility != NavVisibility.HINTED && p.visibility != NavVisibility.KNOWN) return;

        var msg = Instantiate(_destinationMessageTemplate);
        msg.Set(p.destination);
        msg.gameObject.SetActive(false);

        _messageQueue.Enqueue(msg);
    }

    void OutfitUnlockedCallback(GameEventType gameEventType, IGameEventParams e)
    {
        OutfitUnlockedEventParams p = e as OutfitUnlockedEventParams;
        if (p == null) return;
        // Outfits marked _dontCelebrate are unlocked without a message.
        if (p.data._dontCelebrate)  return;

        var msg = Instantiate(_outfitLearnedMessageTemplate);
        msg.Set(p.data);
        msg.gameObject.SetActive(false);

        _messageQueue.Enqueue(msg);
    }

    void Update()
    {
        // Attention is requested only when nothing is pending; MessageRemovedCallback clears the
        // flag again.
        if (!_awaitingMessage && _messageQueue.Count > 0)
        {
            _awaitingMessage = true;
            GameUtil.AttentionManager.Enqueue(this);
        }
        
    }


    /// <summary>
    /// Runs when a displayed message is removed. Clearing the flag lets the next Update request
    /// attention for the following queued message.
    /// </summary>
    void MessageRemovedCallback(ActivityLogMessage msg)
    {
        _awaitingMessage = false;
        ActionDelegateOverride.Invoke(AttentionFinished);
    }

    /// <summary>
    /// Runs when attention is granted. Dequeue cannot meet an empty queue here, because Update
    /// enqueues this seeker only while messages wait, and only this method removes them.
    /// </summary>
    public void OnAttentionGiven()
    {
        ActionDelegateOverride.Invoke(AttentionGiven);
        var msg = _messageQueue.Dequeue();
        msg.Removed += MessageRemovedCallback;
        DisplayMessage(msg);
    }
}
