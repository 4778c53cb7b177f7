/*
 * Each LateUpdate picks the entry whose direction best matches the last active direction of
 * _directionObject by largest dot product, and when the pick changes applies its sorting layer and
 * local z offset.
 */
using System;
using UnityEngine;

public class SortingLayerByDirection : MonoBehaviour
{

    [Serializable]
    public struct DirectionLayerPair
    {
        public Vector2 direction;
        public string layer;
        public float zLocalPosition;
    }

    public BehaviourManager _directionObject;
    public DirectionLayerPair[] _directionLayerPairs;

    private DirectionLayerPair _lastUsedSettings;

    void LateUpdate ()
    {
        // Needs at least one entry; on equal dot products the earlier entry wins because the
        // comparison is strict.
        DirectionLayerPair layerPair = _directionLayerPairs[0];
        float lastDotSmall = float.NegativeInfinity;

        foreach (var kvp in _directionLayerPairs)
        {
            float dot = Vector2.Dot(kvp.direction, _directionObject.lastActiveDirection);

            if (dot > lastDotSmall)
            {
                layerPair = kvp;
                lastDotSmall = dot;
            }
        }

        if(layerPair.direction != _lastUsedSettings.direction)
        {
            GetComponent<Renderer>().sortingLayerName = layerPair.layer;

            // Swaps the offsets instead of overwriting z: z 2, old offset 0.5 and new offset 1
            // give 2.5.
            float newPosition = transform.localPosition.z - _lastUsedSettings.zLocalPosition + layerPair.zLocalPosition;
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, newPosition);

            _lastUsedSettings = layerPair;
        }
    }
}
