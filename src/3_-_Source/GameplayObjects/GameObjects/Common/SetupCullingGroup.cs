/*
 * Periodically switches a list of objects on or off depending on how far each one lies outside the
 * exploration camera's view, so objects go inactive off screen and come back as they near it.
 * Reset fills the list from the direct children. OnEnable starts a single checking coroutine,
 * stopping any previous one, and OnDisable stops it. The coroutine rechecks every listed object
 * about every 0.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetupCullingGroup : MonoBehaviour
{
    public List<GameObject> _objectsToCull = new List<GameObject>(); 
    public float _cullingRadius = 10.0f;
    private Coroutine _coroutine;

    private void Reset()
    {
        // Reset runs when the component is added or reset in the editor. It replaces the list with
        // the transform's direct children only, not deeper descendants.
        _objectsToCull = new List<GameObject>(this.transform.childCount);
        for (int i = 0; i < this.transform.childCount; i++)
        {
            _objectsToCull.Add(this.transform.GetChild(i).gameObject);
        }
    }

    private void OnEnable()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(CullingCoroutine());
    }

    private void OnDisable()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = null;
    }

    private IEnumerator CullingCoroutine()
    {
        WaitForSeconds delay = new WaitForSeconds(0.1f);
        bool firstDelayDone = false;
        while (true)
        {
            for (int i = 0; i < _objectsToCull.Count; i++)
            {
                // The cast to Vector2 drops z before projecting. Viewport coordinates run from 0
                // to 1 across the visible area on each axis.
                var positionToCull = GameUtil.ExplorationCamera.ScreenCamera.WorldToViewportPoint((Vector2)_objectsToCull[i].transform.position);
                var normPos = Vector2.zero;
                // On each axis, normPos becomes the distance beyond the nearest viewport edge, in
                // viewport units. It is 0 inside the view; for example, x = -0.2 gives 0.2 and x =
                // 1.3 gives 0.3.
                if (positionToCull.x >= 0.0f && positionToCull.x <= 1.0f)
                {
                    normPos.x = 0.0f;
                }
                else if (positionToCull.x < 0.0f)
                {
                    normPos.x = Mathf.Abs(positionToCull.x);
                }
                else
                {
                    normPos.x = positionToCull.x - 1.0f;
                }
                if (positionToCull.y >= 0.0f && positionToCull.y <= 1.0f)
                {
                    normPos.y = 0.0f;
                }
                else if (positionToCull.y < 0.0f)
                {
                    normPos.y = Mathf.Abs(positionToCull.y);
                }
                else
                {
                    normPos.y = positionToCull.y - 1.0f;
                }
                // Scaling by ScreenExtents converts the fractions into the camera's extent units.
                // With a width of 20, an x overshoot of 0.3 becomes 6.
                normPos.x *= GameUtil.ExplorationCamera.ScreenExtents.width;
                normPos.y *= GameUtil.ExplorationCamera.ScreenExtents.height;
                // The larger of the two axis overshoots decides. Deactivated objects stay in the
                // list, so a later pass can reactivate them.
                float dist = Mathf.Max(normPos.x, normPos.y);
                _objectsToCull[i].SetActive(dist <= _cullingRadius);
            }
            if (!firstDelayDone)
            {
                firstDelayDone = true;
                // Only the first wait is a random 0 to 0.1 seconds, which spreads the checks of
                // several instances over different frames. Later waits reuse the cached 0.1 second
                // delay.
                yield return new WaitForSeconds(Random.value * 0.1f);
                continue;
            }
            yield return delay;
        }
    }
}
