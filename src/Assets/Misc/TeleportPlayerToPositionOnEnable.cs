/*
 * On enable, moves a chosen character to a target transform plus an offset. The character comes
 * from a spirit type or from the Stella/Cat choice, and velocity can be zeroed first. Its
 * behaviour manager is used to end the current behaviour and to exit any inside mask it overlaps
 * before the move. After the next physics step, the character enters whichever mask it overlaps at
 * the new spot.
 */
using UnityEngine;
using System.Collections;

public class TeleportPlayerToPositionOnEnable : MonoBehaviour
{
    public enum CharacterIdentity { Stella, Cat };
    private Transform _player;
    private Rigidbody2D _rb;

    private SeeInsideMask _insideMask;

    public bool _useSpiritType;
    public SpiritType _spirit;
    public CharacterIdentity _character;
    public Transform _teleportPosition;
    public Vector2 _offset;
    public bool _removeVelocity = false;

    public bool _doNotTerminateBehaviour;

    private void OnEnable()
    {
        // When the target has an ObjectTarget, the resolved transform overwrites the field, so
        // later enables use it directly.
        ObjectTarget objTarget = _teleportPosition.GetComponent<ObjectTarget>();

        if (objTarget != null)
        {
            _teleportPosition = objTarget.GetTarget().transform;
        }

        BehaviourManager manager = null;
        if (_useSpiritType)
        {
            _player = GameUtil.GetSpiritManager(_spirit).transform;
            manager = _player.GetComponentInChildren<BehaviourManager>();
            if (_removeVelocity)
            {
                _rb = _player.GetComponent<Rigidbody2D>();
            }
        }
        else
        {
            if (_character == CharacterIdentity.Stella)
            {
                manager = GameUtil.PlayerCharacter._behaviourManager;
                _player = GameUtil.PlayerObject.transform;
                if (_removeVelocity)
                {
                    _rb = GameUtil.PlayerObject.GetComponent<Rigidbody2D>();
                }
            }
            else if (_character == CharacterIdentity.Cat)
            {
                manager = GameUtil.CatCharacter._behaviourManager;
                _player = GameUtil.CatObject.transform;
                if (_removeVelocity)
                {
                    _rb = GameUtil.CatObject.GetComponent<Rigidbody2D>();
                }
            }
        }

        if (_removeVelocity)
        {
            _rb.velocity = Vector2.zero;
        }

        if (manager != null && !_doNotTerminateBehaviour)
        {
            manager._lastBehaviour.Terminate();
        }

        if (manager != null)
        {
            // This exit happens at the old position, before the move.
            _insideMask = PlayerTeleportToOtherPlayerBehaviour.CurrentlyCollidingInsideMask(manager);
            if (_insideMask != null)
            {
                _insideMask.ExitInside(manager, true);
            }
        }

        // Replaces x and y and keeps the character's own z.
        _player.transform.position = new Vector3(_teleportPosition.position.x, _teleportPosition.position.y, _player.transform.position.z) + (Vector3)_offset;

        if (manager != null)
        {
            StartCoroutine(EnterInsideMask(manager));
        }
    }

    private void OnDisable()
    {
        // Cancels a pending re-enter if the object is disabled before the physics step.
        StopAllCoroutines();
    }

    private IEnumerator EnterInsideMask(BehaviourManager manager)
    {
        // Resumes after the physics step, so overlaps at the new position are registered before
        // the check.
        yield return new WaitForFixedUpdate();

        _insideMask = PlayerTeleportToOtherPlayerBehaviour.CurrentlyCollidingInsideMask(manager);
        if (_insideMask != null)
        {
            _insideMask.EnterInside(manager, true);
        }
    }
}
