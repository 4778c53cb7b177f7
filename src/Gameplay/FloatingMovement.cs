/*
 * Bobs an object, or each of its children instead, along a direction around its starting local
 * position. It uses a ping-pong of level time that can be smoothed, and children can be
 * phase-shifted by index. Motion is skipped while the object is 70 or more units from the
 * exploration camera on X.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatingMovement : MonoBehaviour
{
    public float _motionRange = 1;
    public float _motionSpeed = 1;

    public float _startingPosition = 0.5f;
    public Vector3 _direction = Vector3.up;

    public bool _useSmoothStep = true;
    public float _childrenFloatVariance = 0f;

    private List<Vector3> _childrenPosition = new List<Vector3>();
    private Vector3 _initialPosition;
    private Vector3 _halfChange;

    private void Start()
    {
        _initialPosition = transform.localPosition;
        // Half the travel. For example, a range of 2 along up moves between the start y-1 and y+1.
        _halfChange = _direction * _motionRange * 0.5f;

        // Save initial child positions
        for (int i = 0; i < transform.childCount; i++)
        {
            _childrenPosition.Add(transform.GetChild(i).localPosition);
        }
    }

    private void Update()
    {
        // Only do this is object is close to the visible camera
        if (Mathf.Abs(transform.position.x - GameUtil.ExplorationCamera.transform.position.x) < 70)
        {
            // _startingPosition offsets the phase. With the default 0.5, motion begins at the
            // midpoint.
            float t = Mathf.PingPong(_startingPosition + (Time.timeSinceLevelLoad * _motionSpeed), 1);
            if (_useSmoothStep)
            {
                t = Mathf.SmoothStep(0, 1, t);
            }

            // Only do translation on itself if it shouldn't float its children instead
            if (transform.childCount == 0)
            {
                transform.localPosition = Vector3.Lerp(_initialPosition - _halfChange, _initialPosition + _halfChange, t);
            }

            // Float Children
            for (int i = 0; i < transform.childCount && i < _childrenPosition.Count; i++)
            {
                // Child i is phase-shifted by i times the variance. For example, with a variance
                // of 0.25, child 2 runs at t+0.5. Only children present at Start are moved.
                transform.GetChild(i).localPosition = Vector3.Lerp(_childrenPosition[i] - _halfChange, _childrenPosition[i] + _halfChange, Mathf.PingPong((i * _childrenFloatVariance) + t, 1));
            }
        }
    }
}
