/*
 * Idle variant played while the character is being hugged. It runs while the HUG or HUG_CAT flag
 * is set and picks a separate reaction clip for HUG_CAT. It also works out where the hugging
 * character should stand. Turning is disabled, so the facing used for that position stays fixed
 * during the hug.
 */
using UnityEngine;

public class HugBehaviour : IdleBehaviour {
    [TooltipAttribute("Played by spirit when hugged by cat")]
    public BehaviourAnimation _catHugReactionAnimation;
    public float _hugOffset = 0.6f;
    public float _catHugOffset;
    [SerializeField] private tk2dSprite _hugSprite;
    
    private BehaviourAnimation _defaultAnimation;
    protected override void Awake() {
        base.Awake();
        // The inspector-set animation is saved so InitiateInternal can switch between it and the
        // cat reaction.
        _defaultAnimation = _animation;
    }

    public Vector2 GetHugPosition(Character interactingCharacter) {
        if (interactingCharacter != null) {
            // For the additional-player character, the hug spot is offset from this object's
            // position by _catHugOffset toward the last facing direction.
            if (interactingCharacter._characterType == CharacterType.AdditionalPlayer) {
                return new Vector2(transform.position.x + Mathf.Sign(_manager._lastBehaviour.LastActiveDirection.x) * _catHugOffset, transform.position.y);
            }
        }

        if (_hugSprite) {
            // Mathf.Sign returns 1 for 0, so an x facing of 0 counts as right. For example, facing
            // left with the sprite at x = 10 gives x = 9.4.
            return new Vector3(_hugSprite.transform.position.x + Mathf.Sign(_manager._lastBehaviour.LastActiveDirection.x) * _hugOffset, _hugSprite.transform.position.y, _hugSprite.transform.position.z);
        }
        return transform.position;
    }

    public override bool CanTurn() {
        return false;
    }
    
    protected override void InitiateInternal() {
        base.InitiateInternal();
        if (_manager.HasBehaviourFlags(BehaviourFlag.HUG_CAT)) {
            _animation = _catHugReactionAnimation;
        }
        else {
            _animation = _defaultAnimation;
        }
    }

    protected override void ExecuteInternal() {
        base.ExecuteInternal();
        if (!_manager.HasBehaviourFlags(BehaviourFlag.HUG) && !_manager.HasBehaviourFlags(BehaviourFlag.HUG_CAT)) {
            Terminate();
        }
    }

    public override bool CanExecute()
    {
        return base.CanExecute() && (_manager.HasBehaviourFlags(BehaviourFlag.HUG) || _manager.HasBehaviourFlags(BehaviourFlag.HUG_CAT));
    }
}
