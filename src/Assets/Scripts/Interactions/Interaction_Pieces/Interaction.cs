/*
 * Lets characters reach an InteractionResponse, taken from this object or a parent when none is
 * assigned. Characters are filtered by type, by whether the response is free, and by whether they
 * are busy; subclasses add their own conditions in AttemptInteraction. Once started, Update lets
 * the character cancel with _cancelInteractionInput while the response allows it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Interaction : MonoBehaviour
{
    public InteractionResponse _interactionResponse;
    public List<CharacterType> _excludeCharacterType = new List<CharacterType>();
    public InputType _cancelInteractionInput = InputType.ACTION_CANCEL;
    public bool _cancelInteractionWhenDisabled = true;
    public bool _isLessPrioritized;
    public float _distanceMultiplier = 1f;

    [HideInInspector]
    public bool _running;

    private Character _character;

    protected virtual void Awake()
    {
        if (_interactionResponse == null)
        {
            _interactionResponse = GetComponentInParent<InteractionResponse>();
        }
    }

    private void Update()
    {
        // The cancel goes through InteractCancel, which only records it while the response is
        // locked.
        if (_running && _character != null && _character._controller != null && _interactionResponse.running
            && _interactionResponse.CanBeCanceledByInteraction() && _character._controller.GetActionStart(_cancelInteractionInput))
        {
            _interactionResponse.InteractCancel();
        }
    }

    public bool AccessibleTo(Character character)
    {
        return character != null && isActiveAndEnabled && _interactionResponse != null && !_excludeCharacterType.Contains(character._characterType)
            && (!_interactionResponse.running || _interactionResponse.interactingCharacter == character);
    }

    public virtual bool InteractionReachable(Character character)
    {
        // Busy characters are also refused.
        return AccessibleTo(character) && !_interactionResponse.running && !character.IsBusy;
    }

    public virtual bool AttemptInteraction(Character character)
    {
        return InteractionReachable(character);
    }

    public void StartInteraction(Character character)
    {
        _character = character;
        _running = true;
        _interactionResponse.InteractStart(character, this);
    }

    public void StopInteraction()
    {
        // _running is cleared even when the response is missing or has already stopped.
        _running = false;
        if (_interactionResponse != null && _interactionResponse.running)
        {
            _interactionResponse.InteractEnd();
        }
    }

    public bool InteractionFinished()
    {
        // A missing response counts as finished.
        return _interactionResponse == null || !_interactionResponse.running;
    }
}
