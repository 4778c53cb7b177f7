/*
 * Gives a target a random x/y scale once and stores it, so the same scale comes back when the
 * object is restored. NewSerializable rolls a new scale and Deserialize reads the saved one; both
 * then apply it with z fixed at 1, and Serialize writes the stored pair.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class SerializedRandomScale : SerializableObject
{
    public Transform _target;

    public Vector2 _min = new Vector2(1f, 1f);
    public Vector2 _max = new Vector2(1f, 1f);
    /// <summary>
    /// How much to separate the xy scale as variability increases (0: no separation).
    /// Lower values result in more symmetrical objects.
    /// </summary>
    public float _maxVariance = 0.15f;

    /// <summary>
    /// Only x and y are kept; this pair is the whole saved state.
    /// </summary>
    private Vector2 _serializedLocalScale;

    public override void Deserialize(byte[] data)
    {
        _serializedLocalScale = DataSerializer.Deserialize<Vector2>(data);
        ApplyRandomScale();
    }

    public override void NewSerializable()
    {
        _serializedLocalScale = GenerateRandomScale();
        ApplyRandomScale();
    }

    public override byte[] Serialize() => DataSerializer.Serialize(_serializedLocalScale);

    private void ApplyRandomScale()
    {
        // Without a target the stored scale is kept but not applied.
        if (!_target)
            return;
        _target.transform.localScale = new Vector3(_serializedLocalScale.x, _serializedLocalScale.y, 1f);
    }

    /// <summary>
    /// One shared random value sets the overall size, and each axis moves by up to ±_maxVariance of
    /// it. Example: shared 0.5 with variance 0.15 gives a per-axis factor between 0.425 and 0.575,
    /// lerped between _min and _max. Mathf.Lerp clamps factors above 1, so axes whose factor
    /// exceeds 1 land exactly on _max.
    /// </summary>
    private Vector3 GenerateRandomScale()
    {
        float sharedVariance = Random.value;
        return new Vector2(Mathf.Lerp(_min.x, _max.x, Mathf.Lerp((1f + _maxVariance) * sharedVariance, (1f - _maxVariance) * sharedVariance, Random.value)),
            Mathf.Lerp(_min.y, _max.y, Mathf.Lerp((1f + _maxVariance) * sharedVariance, (1f - _maxVariance) * sharedVariance, Random.value)));
    }
}
