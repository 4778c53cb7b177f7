/*
 * Keeps a set of objects active only while the current boat lies fully between two marker
 * transforms on the x axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_EnableWhenBoatBetweenObjectXPositions : MonoBehaviour
{
    public Transform _leftBound;
    public Transform _rightBound;
    public List<GameObject> _objectsToEnable;

    private float _boatBack;
    private float _boatFront;

    void Start()
    {
        // Boat ends are read once here. Update compares these stored values, needing the front
        // left of the right marker and the back right of the left marker.
        _boatBack = GameUtil.BoatManager.CurrentBoat.BackPosition.x;
        _boatFront = GameUtil.BoatManager.CurrentBoat.FrontPosition.x;
    }

    // Update is called once per frame
    void Update()
    {
        if (_boatFront < _rightBound.position.x && _boatBack > _leftBound.position.x) {
            EnableObjects();
        } else {
            DisableObjects();
        }
    }

    void DisableObjects() {
        foreach (GameObject o in _objectsToEnable) {
            // Checking activeSelf skips redundant SetActive calls.
            if (o.activeSelf) {
                o.SetActive(false);
            }
        }
    }

    void EnableObjects() {
        foreach (GameObject o in _objectsToEnable) {
            if (!o.activeSelf) {
                o.SetActive(true);
            }
        }
    }
}
