/*
 * While enabled, starts a vibration of _intensity lasting _time seconds for the given player every
 * _interval seconds; disabling ends the loop and stops that player's vibrations.
 */
using System.Collections;
using UnityEngine;

public class VibrateOnEnable : MonoBehaviour
{
    public int _playerId;
    public float _time = 0.5f;
    public float _intensity = 0.25f;
    public float _interval = 0.8f;

    /// <summary>
    /// Kept so OnDisable can stop just this loop.
    /// </summary>
    private Coroutine _vibrateCoroutine;

    private void OnEnable()
    {
        _vibrateCoroutine = StartCoroutine(Vibrate());
    }

    private IEnumerator Vibrate()
    {
        while (true)
        {
            GameUtil.VibrationManager.StartVibrations(_intensity, _time, _playerId);
            yield return new WaitForSeconds(_interval);
        }
    }

    private void OnDisable()
    {
        if (_vibrateCoroutine != null)
        {
            StopCoroutine(_vibrateCoroutine);
            _vibrateCoroutine = null;
        }
        GameUtil.VibrationManager.StopVibrations(_playerId);
    }
}
