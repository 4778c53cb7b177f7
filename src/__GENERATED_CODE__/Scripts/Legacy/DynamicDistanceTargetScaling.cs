/*
 * Each frame, scales the listed objects uniformly by the distance to the nearest target. The scale
 * runs from _minSize at _minDistance or closer up to 1 at _maxDistance or beyond.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicDistanceTargetScaling : MonoBehaviour
{
    public ObjectTarget _target;
    public List<GameObject> _objectsToScale = new List<GameObject>();
    public float _minDistance = 10;
    public float _maxDistance = 30;
    public float _minSize = 0.2f;

    private void Update()
    {
        float distanceToTarget = ( (Vector2)( _target.GetClosestTarget( transform, float.MaxValue ).transform.position - transform.position ) ).magnitude;
        // Example with the defaults: distance 20 gives (20 - 10) / 20 = 0.5, so the scale is 0.2 +
        // 0.8 × 0.5 = 0.6.
        distanceToTarget = _minSize + ( 1 - _minSize ) * Mathf.Clamp( ( distanceToTarget - _minDistance ) / ( _maxDistance - _minDistance ), 0, 1 );

        for ( int i = 0; i < _objectsToScale.Count; i++ )
        {
            _objectsToScale[ i ].transform.localScale = Vector3.one * distanceToTarget;
        }
    }
}
