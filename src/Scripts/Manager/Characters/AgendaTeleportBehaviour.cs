/*
 * Moves a character to the target of its current teleport agenda entry with a two-part visual
 * effect. Initiation stops the body, turns off player input and starts a coroutine. The coroutine
 * plays the teleport-in sequence, moves the feet to the entry's target, snaps them onto the ground
 * below and plays the teleport-out sequence before ending the behaviour. Termination turns input
 * back on and hides both sequences, so a teleport cut short leaves neither effect showing.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.Assertions;

public class AgendaTeleportBehaviour : BaseBehaviour
{
    public Agenda _agenda;
    public BehaviourAnimation _teleportInAnim;
    public BehaviourAnimation _teleportOutAnim;
    public PlaySequence _teleportInSequence;
    public PlaySequence _teleportOutSequence;
    private TeleportAgendaEntry _activeEntry;
    private bool _initialControllerState;
    public bool _includeIgnoredColliders;

    protected override void InitiateInternal()
    {
        base.InitiateInternal();
        _animation = _teleportInAnim;
        // The cast yields null for other entry types. CanExecute only allows teleport entries, so
        // this is set whenever the behaviour runs normally.
        _activeEntry = _agenda.activeEntry as TeleportAgendaEntry;
        _direction = _agenda.activeEntry.lookAt;
        // A zero lookAt means the entry sets no facing, so the last facing is kept.
        if (_direction != Vector2.zero)
        {
            _lastActiveDirection = _direction;
        }

        _manager.physicsManager.ChangeVelocityExternal(Vector2.zero);
        if (_manager._controller)
        {
            // The controller's previous enabled state is saved so Terminate restores it rather
            // than forcing it on.
            _initialControllerState = _manager._controller.enabled;
            _manager._controller.enabled = false;
        }
        // Stopping by name first keeps two teleport coroutines from running at once when the
        // behaviour is restarted.
        StopCoroutine("TeleportCoroutine");
        StartCoroutine("TeleportCoroutine");
    }

    protected override void TerminateInternal()
    {
        if (_activeEntry != null)
        {
            // The entry's facing is applied again on exit so the character keeps looking the way
            // the agenda asks after the teleport.
            _direction = _agenda.activeEntry.lookAt;
            if (_direction != Vector2.zero)
                _lastActiveDirection = _direction;
        }

        StopCoroutine("TeleportCoroutine");
        if (_manager._controller)
            _manager._controller.enabled = _initialControllerState;
        // Both sequence objects are hidden here as well, for the case where the coroutine was
        // stopped part-way.
        _teleportInSequence.gameObject.SetActive(false);
        _teleportOutSequence.gameObject.SetActive(false);
        base.TerminateInternal();
    }
    
    private IEnumerator TeleportCoroutine()
    {
        _teleportInSequence.gameObject.SetActive(true);
        yield return new WaitForPlaySequenceEnd(_teleportInSequence);
        _teleportInSequence.gameObject.SetActive(false);
        _manager.physicsManager.feetPosition = _activeEntry.GetTargetPosition();
        // Physics colliders are synced to the moved transform so the ground query below casts from
        // the new spot, not the old one.
        Physics2D.SyncTransforms();
        _manager.physicsManager.feetPosition = _manager.physicsManager.GetGroundContactPoint(5f, 1f, _includeIgnoredColliders).point;
        _animation = _teleportOutAnim;
        _teleportOutSequence.gameObject.SetActive(true);
        yield return new WaitForPlaySequenceEnd(_teleportOutSequence);
        _teleportOutSequence.gameObject.SetActive(false);
        // The check avoids calling Terminate a second time if something else already ended the
        // behaviour.
        if (_isExecuting)
            Terminate();
    }

    public override bool CanExecute()
    {
        // The activeEntry check is written twice: once as a plain C# null test and once through
        // the Unity object bool conversion. The behaviour only runs for a teleport entry whose
        // character is not already at the position.
        return base.CanExecute() && _agenda.activeEntry != null && _agenda.activeEntry && _agenda.activeEntry is TeleportAgendaEntry && !_agenda.activeEntry.isAtPosition;
    }
}
