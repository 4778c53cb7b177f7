/*
 * Shrinks a trail's width multiplier to zero over about 1/_fadeSpeed seconds once StartGFXFadeOut
 * is called; the object itself is left in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_ExocetCollectible : MonoBehaviour
{
    public TrailRenderer _trail;
    public float _fadeSpeed;
    public void StartGFXFadeOut()
    {
        StartCoroutine(GFXFadeOut());
    }
    public IEnumerator GFXFadeOut()
    {

        float t = 0;
        float originalWidth = _trail.widthMultiplier;

        while (t < 1)
        {
            t += Time.deltaTime * _fadeSpeed;
            _trail.widthMultiplier = Mathf.Lerp(originalWidth, 0, t);
            yield return null;
        }
    }
}
