/*
 * Holds a target transform at the world rotation it had when this component was enabled,
 * reapplying it every frame; disables itself in Awake when no target is assigned.
 */
using UnityEngine;

public class ConstantWorldRotation : MonoBehaviour
{
    [TooltipAttribute("This objects initial world rotation will be preserved so long as this script is active.")]
    public Transform _objectToRotate;

    Quaternion _rotation;

    void Awake()
    {
        if (_objectToRotate == null)
        {
            enabled = false;
        }
    }

    void OnEnable()
    {
        _rotation = _objectToRotate.rotation;
    }

    void Update()
    {
        _objectToRotate.rotation = _rotation;
    }
}
