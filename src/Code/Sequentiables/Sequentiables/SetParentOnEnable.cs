/*
 * Moves _object under _newParent on enable, and if _revertParentOnDisable is set, returns it to
 * the parent it had then when disabled.
 */
using UnityEngine;

public class SetParentOnEnable : MonoBehaviour
{
    public GameObject _object;
    public Transform _newParent;
    public bool _revertParentOnDisable = false;
    private Transform _previousParent;

    private void OnEnable()
    {
        if (_revertParentOnDisable)
            _previousParent = _object.transform.parent;
        _object.transform.SetParent(_newParent);
    }

    private void OnDisable()
    {
        if (_revertParentOnDisable)
        {
            _object.transform.SetParent(_previousParent);
        }

    }

}
