/*
 * Turns an object on once the nearest target's PhysicsManager reports grounded. With
 * _disableWhenNotGrounded set, the object follows the grounded state both ways every frame.
 */
using UnityEngine;

public class EnableWhenTargetGrounded : MonoBehaviour
{
    public ObjectTarget _target;
    public GameObject _objectToEnable;
    public bool _disableWhenNotGrounded;

    private PhysicsManager _physicsManager;

    void Start()
    {
        // The target is resolved once at Start, so a target that becomes nearer later is not
        // picked up.
        _physicsManager = _target.GetClosestTarget( transform, float.MaxValue ).GetComponentInChildren<PhysicsManager>();
    }

    void Update()
    {
        if ( !_disableWhenNotGrounded )
        {
            if ( !_objectToEnable.activeSelf && _physicsManager.isGrounded )
            {
                _objectToEnable.SetActive( true );
            }
        }
        else
        {
            _objectToEnable.SetActive( _physicsManager.isGrounded );
        }
    }
}
