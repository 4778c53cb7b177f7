/*
 * Scales the alpha of two groups of sprites by two energy levels, one for the arch and one for the
 * ball. Start records each sprite's original alpha. Every Update sets the alpha to that original
 * scaled by the matching level and leaves RGB as it is. The power-on and power-off coroutines ramp
 * a level linearly between 0 and 1 over the given number of seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FX_PlazaVFXController : MonoBehaviour
{
    public float _energyLevelArch;
    public float _energyLevelBall;

    public SpriteRenderer[] _alphaControlledByArchEnergyLevel;
    public SpriteRenderer[] _alphaControlledByBallEnergyLevel;

    /// <summary>
    /// These arrays are in the same order as the sprite arrays and are filled in Start.
    /// </summary>
    private float[] _initialOpacityArchObjs;
    private float[] _initialOpacityBallObjs;

    private void Start()
    {
        _initialOpacityArchObjs = new float[_alphaControlledByArchEnergyLevel.Length];
        _initialOpacityBallObjs = new float[_alphaControlledByBallEnergyLevel.Length];

        for (int i = 0; i < _alphaControlledByArchEnergyLevel.Length; i++)
        {
            _initialOpacityArchObjs[i] = _alphaControlledByArchEnergyLevel[i].color.a;
        }

        for (int i = 0; i < _alphaControlledByBallEnergyLevel.Length; i++)
        {
            _initialOpacityBallObjs[i] = _alphaControlledByBallEnergyLevel[i].color.a;
        }
    }

    private void Update()
    {
        UpdateAlphaFromEnergyLevel();
    }

    private void UpdateAlphaFromEnergyLevel()
    {
        for (int i = 0; i < _alphaControlledByArchEnergyLevel.Length; i++)
        {
            Color color = _alphaControlledByArchEnergyLevel[i].color;
            // Energy 0 hides the sprite and energy 1 restores its original alpha. For example, an
            // original alpha of 0.8 at energy 0.5 gives 0.4, and Lerp clamps the energy to 0–1.
            _alphaControlledByArchEnergyLevel[i].color = new Color(color.r, color.g, color.b, Mathf.Lerp(0, _initialOpacityArchObjs[i], _energyLevelArch));
        }

        for (int i = 0; i < _alphaControlledByBallEnergyLevel.Length; i++)
        {
            Color color = _alphaControlledByBallEnergyLevel[i].color;
            _alphaControlledByBallEnergyLevel[i].color = new Color(color.r, color.g, color.b, Mathf.Lerp(0, _initialOpacityBallObjs[i], _energyLevelBall));
        }
    }

    public void StartPowerOnArch(float time)
    {
        StartCoroutine(PowerOnArch(time));
    }

    public void StartPowerOffArch(float time)
    {
        StartCoroutine(PowerOffArch(time));
    }

    private IEnumerator PowerOnArch(float time)
    {
        float t = 0;
        // On the last frame t can pass the given time, pushing the level above 1 (or below 0 when
        // powering off). The Lerp in UpdateAlphaFromEnergyLevel clamps this.
        while (t < time)
        {
            t += Time.deltaTime;
            _energyLevelArch = t / time;
            yield return null;
        }
    }

    private IEnumerator PowerOffArch(float time)
    {
        float t = time;
        while (t > 0)
        {
            t -= Time.deltaTime;
            _energyLevelArch = t / time;
            yield return null;
        }
    }





    public void StartPowerOnBall(float time)
    {
        StartCoroutine(PowerOnBall(time));
    }

    public void StartPowerOffBall(float time)
    {
        // Starts only when the object is active, because StartCoroutine cannot run on an inactive
        // GameObject.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PowerOffBall(time));
        }
    }

    private IEnumerator PowerOnBall(float time)
    {
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            _energyLevelBall = t / time;
            yield return null;
        }
    }

    private IEnumerator PowerOffBall(float time)
    {
        float t = time;
        while (t > 0)
        {
            t -= Time.deltaTime;
            _energyLevelBall = t / time;
            yield return null;
        }
    }

    
}
