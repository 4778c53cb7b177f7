/*
 * On every enable, replaces x and y local scale with a random uniform base between _minScale and
 * _maxScale, each axis then multiplied by 1 plus a random offset within its variance; base 1.5
 * with an x offset of -0.2 gives x 1.2. Z is kept.
 */
using System;
using UnityEngine;

public class RandomLinearScaleWithVariance : MonoBehaviour
{
    public float _minScale;
    public float _maxScale;
    public float _varianceX;
    public float _varianceY;

    private void OnEnable()
    {
        Vector2 baseScale = Vector2.one * Mathf.Lerp(_minScale, _maxScale, UnityEngine.Random.value);
        float xVariance = 1.0f + Mathf.Lerp(-_varianceX, _varianceX, UnityEngine.Random.value);
        float yVariance = 1.0f + Mathf.Lerp(-_varianceY, _varianceY, UnityEngine.Random.value);

        transform.localScale = new Vector3(baseScale.x * xVariance, baseScale.y * yVariance, transform.localScale.z);
    }
}
