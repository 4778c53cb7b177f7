/*
 * Each time the object is enabled, sets the CanvasGroup alpha to _initialAlphaValue, waits one
 * frame, then moves it toward _targetAlphaValue every frame until the two are equal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class FadeCanvasGroup : MonoBehaviour
{
    public CanvasGroup _canvasGroup;
	public float _targetAlphaValue = 1.0f;
    public float _fadeTime = 0.3f;
    public float _initialAlphaValue = 0.0f;

    void Reset()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    void OnEnable()
    {
        StopCoroutine("ExecuteFadeCanvasGroup");
        StartCoroutine("ExecuteFadeCanvasGroup");
    }

    private IEnumerator ExecuteFadeCanvasGroup()
    {
        _canvasGroup.alpha = _initialAlphaValue;
        yield return null;
        while (_canvasGroup.alpha != _targetAlphaValue) 
        {
            // The step is 1/_fadeTime per second, so _fadeTime 0.3 covers 0 to 1 in 0.3 s.
            // MoveTowards lands exactly on the target, which ends the loop.
            _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, _targetAlphaValue, 1.0F / _fadeTime * Time.deltaTime); 
            yield return null;
        }
    }
}
