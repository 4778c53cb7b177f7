/*
 * Sets a random Z rotation on _target, or on this object when no target is assigned, once in Start
 * and again on each later enable. _isInitialized stops OnEnable from rotating before Start, so the
 * first activation rotates only once.
 */
using UnityEngine;

public class StartWithRandomRotation : MonoBehaviour // Rotate a transform by a random amount
{
    public float _randomAngle = 180;
    public Transform _target;

    private bool _isInitialized = false;

	private void Start ()
    {
        ApplyRotation();

        _isInitialized = true;
	}

    private void OnEnable()
    {
        if(_isInitialized)
        {
            ApplyRotation();
        }        
    }

    private void ApplyRotation()
    {
        if(_target == null)
        {
            // The angle is uniform between -_randomAngle and _randomAngle, and it replaces the
            // world rotation outright; the default of 180 allows any angle.
            transform.rotation = Quaternion.AngleAxis(_randomAngle * 2 * Random.value - _randomAngle, Vector3.forward);
        }
        else
        {
            _target.rotation = Quaternion.AngleAxis(_randomAngle * 2 * Random.value - _randomAngle, Vector3.forward);
        }
    }
}
