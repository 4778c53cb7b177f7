/*
 * When a trade started by this interaction commits items into the destination inventory, the
 * committed items are filtered and the conversation manager plays a positive or a negative
 * reaction conversation; the interaction then ends once that conversation finishes. The
 * transaction callback is subscribed at interaction start and removed at interaction end.
 * _waitingForConversationEnd marks a reaction in progress, so a trade ending at that point does
 * not close the interaction early, and ending the interaction cuts the conversation short.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DenizenGiveInteractionResponse : CharacterTradeInteractionResponse
{
    public ConversationManager _conversationManager;
    public ItemGiveCategory _catergory;
    private bool _waitingForConversationEnd;
    private Character _character;
    public BaseItemFilter _reactionFilter;
    public Conversation _positiveReactionConversation;
    public Conversation _negativeReactionConversation;

    protected override void Awake()
    {
        _character = GetComponentInParent<Character>();

        // Falls back to the parent character's manager only when none was assigned, and does so
        // before base.Awake runs.
        if(!_conversationManager && _character)
        {
            _conversationManager = _character._conversationManager;
        }

        base.Awake();
    }

    protected override void OnInteractionStart()
    {
        base.OnInteractionStart();
        _tradeHandler.TransactionSucceeded += OnTransactionSucceededCallback;
        // Cleared on every start so a flag left from an earlier interaction cannot make
        // OnTradeEndedCallback ignore this trade's end.
        _waitingForConversationEnd = false;
    }

    protected override void OnInteractionEnd()
    {
        if(_waitingForConversationEnd)
        {
            // Unsubscribed before EndConversation, so if ending raises ConversationEnded,
            // ConversationEndedCallback does not call InteractEnd a second time from inside this
            // method.
            _conversationManager.ConversationEnded -= ConversationEndedCallback;
            _conversationManager.EndConversation(true);
        }

        if(_tradeHandler.running)
        {
            _tradeHandler.CancelTrade();
        }

        _tradeHandler.TransactionSucceeded -= OnTransactionSucceededCallback;

        base.OnInteractionEnd();
    }

    private void OnTransactionSucceededCallback(Inventory.Transaction transaction)
    {
        // Only transactions that put items into the destination inventory get a reaction; items
        // moved the other way are ignored.
        if (transaction.destinationInventory != _destinationInventory)
        {
            return;
        }
        _waitingForConversationEnd = true;
        _conversationManager.ConversationEnded += ConversationEndedCallback;

        var filteredItems = transaction.GetCommitedItems();

        _reactionFilter.Filter(filteredItems);

        // The choice is made on this list's count after Filter has run on it: no remaining items
        // gives the negative reaction, one or more gives the positive one.
        if (filteredItems.Count == 0)
        {
            _conversationManager.TalkTo(interactingCharacter, _negativeReactionConversation);
        }
        else
        {
            _conversationManager.TalkTo(interactingCharacter, _positiveReactionConversation);
        }
    }

    private void ConversationEndedCallback()
    {
        _conversationManager.ConversationEnded -= ConversationEndedCallback;
        _waitingForConversationEnd = false;
        InteractEnd();
    }

    protected override void OnTradeEndedCallback()
    {
        // While a reaction is playing, the trade ending is ignored and ConversationEndedCallback
        // ends the interaction instead.
        if(!_waitingForConversationEnd)
        {
            base.OnTradeEndedCallback();
            InteractEnd();
        }
    }
}
