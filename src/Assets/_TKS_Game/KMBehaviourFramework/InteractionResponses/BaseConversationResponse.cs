/*
 * Runs a conversation as the response to an interaction. Starting the interaction hooks the
 * manager's ConversationEnded event to InteractEnd and starts a conversation; ending it unhooks
 * the event, closes any conversation still active and calls the spirit manager's Talk. Without a
 * conversation manager the interaction ends at once.
 */
using UnityEngine;

public abstract class BaseConversationResponse : InteractionResponse
{
  public ConversationManager _conversationManager;
  public bool _disableQuery;
  [StringConversationQuery]
  public string _query;
  public Conversation _manualConversation;
  public bool _forceAlwaysAtPosition;
  tk2dSpriteAnimationClip _initialClip;

  protected virtual bool AutomaticConversationManager()
  {
    return false;
  }

    protected override void OnInteractionStart()
    {
        if (_conversationManager == null)
        {
            Debug.LogError(gameObject.name + ": Query Conversation Response could not find a conversation manager. Did you forget to include one?");
            InteractEnd();
            return;
        }

        // The interaction stays open until the manager raises ConversationEnded, which then ends
        // it.
        _conversationManager.ConversationEnded += InteractEnd;

        _initialClip = interactingCharacter._animator.CurrentClip;

        // The manual conversation is used only when the query is disabled and a conversation is
        // assigned; otherwise the query string picks the conversation.
        if (_disableQuery && _manualConversation != null)
        {
            _conversationManager.TalkTo(interactingCharacter, _manualConversation);
        }
        else
        {
            _conversationManager.TalkTo(interactingCharacter, _query, _forceAlwaysAtPosition);
        }
    }

    protected override void OnInteractionEnd()
    {
        if (_conversationManager != null)
        {
            // Unhooking first keeps later conversations on the same shared manager from ending
            // this interaction again.
            _conversationManager.ConversationEnded -= InteractEnd;

            if (_conversationManager.activeConversation)
            {
                _conversationManager.EndConversation(true);
            }
            if (_conversationManager._spiritManager)
            {
                _conversationManager._spiritManager.Talk();
            }
        }
    }
}
