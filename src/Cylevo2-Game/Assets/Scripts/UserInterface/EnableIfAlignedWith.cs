/*
 * Each frame, shows an object while this transform's right axis points toward the closest target.
 * With tolerance 0.1 the dot product must exceed 0.9, about 26 degrees off.
 */
using System;
using UnityEngine;

public class EnableIfAlignedWith : MonoBehaviour
{
    public float _tolerance = .1f;
    public ObjectTarget _target;
    public GameObject _objectToEnable;

    private void Update()
    {
        GameObject target = _target.GetClosestTarget(transform, Single.MaxValue);

        float dot = Vector2.Dot(transform.rotation * Vector3.right, (target.transform.position - transform.position).normalized);
        _objectToEnable.SetActive(1 - dot < _tolerance);
    }
}
