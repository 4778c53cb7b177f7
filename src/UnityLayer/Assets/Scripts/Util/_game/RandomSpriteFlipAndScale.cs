/*
 * Randomizes this object's scale and the flip of the first tk2dSprite on it or its children, once
 * at Start and again on later enables when _resetEachEnable is set.
 */
using System;
using UnityEngine;

public class RandomSpriteFlipAndScale : MonoBehaviour
{

    public bool _resetEachEnable = true;
    public bool _randomFlip = true;
    public bool _randomScale = true;
    public bool _keepAspectRatio;
    public bool _preserveScaleSign;
    public Vector2 _minScale = Vector2.one;
    public Vector2 _maxScale = Vector2.one;

    private bool _isStarted = false;

    private void OnEnable()
    {
        // _isStarted skips the OnEnable that comes before Start, so the first randomization
        // happens only once.
        if(_isStarted && _resetEachEnable)
        {
            ChangeSprite();
        }
    }

    void Start ()
    {
        _isStarted = true;
        ChangeSprite();
	}

    private void ChangeSprite()
    {
        tk2dSprite sprite = GetComponentInChildren<tk2dSprite>();

        if(_randomScale)
        {
            float scaleX = Mathf.Lerp(_minScale.x, _maxScale.x, UnityEngine.Random.value);
            float scaleY = _keepAspectRatio ? scaleX : Mathf.Lerp(_minScale.y, _maxScale.y, UnityEngine.Random.value);

            if(_preserveScaleSign)
            {
                // Keeps an existing mirror: a current x scale of -2 turns a new 1.5 into -1.5;
                // Mathf.Sign returns 1 for zero.
                scaleX *= Mathf.Sign(transform.localScale.x);
                scaleY *= Mathf.Sign(transform.localScale.y);
            }

            transform.localScale = new Vector3(scaleX, scaleY, 1);
        }

        if(_randomFlip && (sprite != null))
        {
            sprite.FlipX = ((UnityEngine.Random.value >= .5f) ? true : false);
        }
    }
}
