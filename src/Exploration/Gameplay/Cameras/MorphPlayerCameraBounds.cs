/*
 * Morphs the static camera bounds of the character interacting with the parent
 * InteractionResponse. It falls back to the player's static camera bounds from GameUtil when that
 * character or its bounds are missing, or when the option is off.
 */
using System.Collections.Generic;
using UnityEngine;

public class MorphPlayerCameraBounds : MorphCameraBounds
{
    public bool _useInteractingPlayerCameraBounds = true;
    public InteractionResponse _interactionResponse;

    protected override bool AutomaticTarget(){ return true; }

    protected override void OnEnable()
    {
        if (_useInteractingPlayerCameraBounds)
        {
            if (_interactionResponse == null)
            {
                _interactionResponse = GetComponentInParent<InteractionResponse>();
            }
            
            if (_interactionResponse == null || _interactionResponse.interactingCharacter == null || _interactionResponse.interactingCharacter._staticCameraBounds == null)
            {
                _targetCameraBound = null;
            }
            else {
                _targetCameraBound = _interactionResponse.interactingCharacter._staticCameraBounds;
            }
        }
        else 
        {
            _targetCameraBound = null;
        }

        // The target must be chosen before the base OnEnable, which reads it through
        // GetTargetCameraBounds. OnDisable reuses the same choice, so removal reaches the bound
        // that received the morph.
        base.OnEnable();
    }

    protected override List<CameraBounds> GetTargetCameraBounds()
    {
        if (_targetCameraBound != null)
        {
            return base.GetTargetCameraBounds();
        }
        else
        {
            return new List<CameraBounds>(){GameUtil.PlayerStaticCameraBounds};
        }
    }
}
