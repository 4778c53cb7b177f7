/*
 * Records the local positions of the listed transforms on the first enable and restores them on
 * each later enable, undoing any movement made in between.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResetLocalPositionOnEnable : MonoBehaviour {

    public Transform[] _transforms;
    List<Vector3> _initialLocalPositions = new List<Vector3>();

    private void OnEnable()
    {
        // The list fills once, in array order, so index i stays paired in both.
        if(_initialLocalPositions.Count < _transforms.Length)
        {
            foreach (Transform tr in _transforms)
            {
                _initialLocalPositions.Add(tr.localPosition);
            }
        }
        else
        {
            for(int i = 0; i < _initialLocalPositions.Count; i++)
            {
                _transforms[i].localPosition = _initialLocalPositions[i];
            }
        }
    }
}
