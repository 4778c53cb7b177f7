/*
 * While this object is enabled, a character's behaviour target is redirected to another
 * transform's position. On enable the character is found through an ObjectTarget on
 * _characterTarget, or else from a Character directly on it, and the current target is stored
 * before being overwritten. On disable the stored target is written back only when
 * _preserveOldTargetOnDisable is set.
 */
using UnityEngine;

public class SetBehaviorTargetOnEnable : MonoBehaviour
{
    public Transform _characterTarget;
    public Transform _newBehaviorTarget;

    public bool _preserveOldTargetOnDisable;

    private Character _character;

    private Vector2 _cachedTarget;


    private void OnEnable()
    {
        // The lookup runs only while the character is unset, so a failed lookup is retried on the
        // next enable and a found character is kept.
        if (_character == null)
        {
            UpdateCharacterRef();
        }

        if (_character == null)
        {
            return;
        }

        if (_character._behaviourManager == null)
        {
            return;
        }

        // The target is captured on every enable, so OnDisable restores whatever was in place just
        // before this enable.
        _cachedTarget = _character._behaviourManager.behaviourTarget;
        _character._behaviourManager.behaviourTarget = _newBehaviorTarget.position;
    }

    private void OnDisable()
    {
        if(_preserveOldTargetOnDisable && _character != null && _character._behaviourManager != null)
        {
            _character._behaviourManager.behaviourTarget = _cachedTarget;
        }
    }


    private void UpdateCharacterRef()
    {
        // An ObjectTarget takes priority: its target object supplies the Character, and a null
        // target leaves _character null so the error below is logged.
        var objectTarget = _characterTarget.GetComponent<ObjectTarget>();

        if (objectTarget != null)
        {
            GameObject target = objectTarget.GetTarget();

            if (target != null)
            {
                _character = target.GetComponent<Character>();
            }
        }
        else
        {
            _character = _characterTarget.GetComponent<Character>();
        }

        if (_character == null)
        {

            Debug.LogError("Could not find Character class on targetCharacter or you<re missing a look at target.");
            return;
        }
    }



}
