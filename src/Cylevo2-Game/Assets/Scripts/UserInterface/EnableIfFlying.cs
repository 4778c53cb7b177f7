/*
 * Each frame, mirrors the physics manager's flying state onto two objects with opposite states;
 * either object may be left unassigned.
 */
using UnityEngine;

public class EnableIfFlying : MonoBehaviour
{
    public PhysicsManager _physicManager;
    public GameObject _enableIfFlying;
    public GameObject _enableIfNotFlying;

    private void Update()
    {
        if (_enableIfFlying != null)
        {
            _enableIfFlying.SetActive(_physicManager.isFlying);
        }

        if (_enableIfNotFlying != null)
        {
            _enableIfNotFlying.SetActive(!_physicManager.isFlying);
        }
    }
}
