/*
 * After the lerp-in completes, keeps the interacting character riding yOffset above
 * _cylevoController each frame. Meanwhile _character is steered by the interacting character's
 * controller and carries the hedgehog behaviour flag. OnInteractionEnd undoes each of these and
 * sets the rider down.
 */
using UnityEngine;

public class CarryInteractionResponse : SyncWithPlayerInteractionResponse
{
    public BehaviourFlag _hedgehogBehaviourFlag;
    public Transform _lerpTarget;
    public float yOffset;
    public GameObject _behavioursParent;
    BaseController _initialController;

    bool _isActive;

    private void Update()
    {
        if (_isActive)
        {
            interactingCharacter.transform.position = _cylevoController.transform.position + Vector3.up * yOffset;

        }
    }

    protected override bool IsActionValid()
    {
        return true;
    }

    protected override Vector3 LerpTarget()
    {
        if (_lerpTarget != null)
        {
            return _lerpTarget.position;
        }
        return transform.position;
    }

    protected override void FallbackAction()
    {
        return;
    }

    protected override void AnimationEndAction()
    {

    }

    protected override void CatAnimationEndAction()
    {

    }

    protected override void OnInteractionEnd()
    {
        base.OnInteractionEnd();
        _character._behaviourManager.RemoveBehaviourFlag(_hedgehogBehaviourFlag);
        _behavioursParent.SetActive(false);
        _character._behaviourManager._controller = _initialController;
        _isActive = false;
        // Drops the rider to the lerp target's x and removes the yOffset added while riding.
        interactingCharacter.transform.position = new Vector3(LerpTarget().x, interactingCharacter.transform.position.y - yOffset, interactingCharacter.transform.position.z);

        // A point 10 units along the last active horizontal direction, so the rider faces the way
        // _character last moved.
        Vector3 positionToFaceTo = new Vector3(LerpTarget().x + _character._behaviourManager.lastActiveDirection.x * 10, interactingCharacter.transform.position.y, interactingCharacter.transform.position.z);

        interactingCharacter.FaceTowardsPosition(positionToFaceTo, false);
    }

    protected override void OnInteractionStart()
    {
        base.OnInteractionStart();
        // Saved before the swap so OnInteractionEnd can give _character its own controller back.
        _initialController = _character._behaviourManager._controller;
        _character._behaviourManager._controller = interactingCharacter._behaviourManager._controller;


    }

    protected override void lerpInCompletedCallback(bool obj)
    {
        base.lerpInCompletedCallback(obj);
        _character._behaviourManager.AddBehaviourFlag(_hedgehogBehaviourFlag);
        _behavioursParent.SetActive(true);
        // Update starts pinning the rider only now, after the base lerp-in has finished.
        _isActive = true;
    }
}
