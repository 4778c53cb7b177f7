/*
 * Debug component for testing controller rumble through Rewired. Player 0's StartVibration button
 * vibrates every joystick that supports it after a set delay. Its StopVibration button cancels
 * pending starts and stops the motors. OnGUI draws the current settings as name and value label
 * pairs.
 */
using System.Collections;
using UnityEngine;

using Rewired;

public class VibrationDebug : MonoBehaviour
{
    public int fontSize = 12;
    /// <summary>
    /// Applied on enable to player 0's first input behavior as its button repeat rate, which sets
    /// how often a held button re-fires GetButtonRepeating.
    /// </summary>
    public int buttonRepeatRate = 10;
    public float _vibrationTime;
    public float _vibrationDelay;
    [Range(0.0f, 1.0f)] public float leftMotorAmplitudeLow;
    [Range(0.0f, 1.0f)] public float rightMotorAmplitudeLow;
    [Range(0.0f, 1.0f)] public float leftMotorAmplitudeHigh;
    [Range(0.0f, 1.0f)] public float rightMotorAmplitudeHigh;

    [Range(40.0f, 640.0f)][Tooltip("The optimal low frequency for the Switch controllers is 160 Hz")] public float lowFrequency = 160.0f;
    [Range(80.0f, 1280.0f)] [Tooltip("The optimal high frequency for the Switch controllers is 320 Hz")] public float highFrequency = 320.0f;
    [Space(6)]
    public float _timeStep = 0.05f;
    public float _amplitudeStep = 0.05f;
    public float _frequencyStep = 5f;

    public void Vibrate()
    {
        // Each call starts its own coroutine, so repeated presses queue overlapping delayed
        // vibrations.
        StartCoroutine(DelayedVibrate());
    }

    public void StopVibration()
    {
        // Stopping coroutines first cancels vibrations still waiting out their delay, then motors
        // already running are stopped.
        StopAllCoroutines();
        foreach (Joystick j in ReInput.controllers.Joysticks)
        {
            if (!j.supportsVibration) continue;
            j.StopVibration();
        }
    }

    IEnumerator DelayedVibrate()
    {
        yield return new WaitForSeconds(_vibrationDelay);
        foreach (Joystick j in ReInput.controllers.Joysticks)
        {
            if (!j.supportsVibration) continue;
            // Only the low amplitudes are sent, as the left and right motor levels, with
            // _vibrationTime as both durations.
            j.SetVibration(leftMotorAmplitudeLow, rightMotorAmplitudeLow, _vibrationTime, _vibrationTime);
        }
    }

    void OnEnable()
    {
        // Setting button repeat rate.
        InputBehavior behavior = ReInput.mapping.GetInputBehavior(0, 0);
        behavior.buttonRepeatRate = buttonRepeatRate;
    }

    void Update()
    {
        Player rewiredPlayer = ReInput.players.GetPlayer(0);
        // A repeating button fires when pressed and again at the repeat rate while held.
        if (rewiredPlayer.GetButtonRepeating("StartVibration"))
        {
            Vibrate();
        }
        if (rewiredPlayer.GetButtonRepeating("StopVibration"))
        {
            StopVibration();
        }
    }

    void OnGUI()
    {
        // Styles are rebuilt on every OnGUI call; grayStyle draws the names in white and
        // greenStyle draws the values in green.
        GUIStyle grayStyle = new GUIStyle();
        GUIStyle greenStyle = new GUIStyle();
        grayStyle.normal.textColor = Color.white;
        greenStyle.normal.textColor = Color.green;
        grayStyle.fontSize = fontSize;
        greenStyle.fontSize = fontSize;

        // Rows move down by space, with a double gap between groups, and each value sits
        // labelWidth to the right of its name.
        float x = 10.0f;
        float labelWidth = 250.0f;
        float y = 25.0f;
        float space = 15.0f;
        float height = 20.0f;

        GUI.Label(new Rect(x, y, labelWidth, height), "Vibration time: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), _vibrationTime.ToString("n2"), greenStyle);

        y += space;
        GUI.Label(new Rect(x, y, labelWidth, height), "Vibration delay: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), _vibrationDelay.ToString("n2"), greenStyle);

        y += 2 * space;
        GUI.Label(new Rect(x, y, labelWidth, height), "Left low amplitude: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), leftMotorAmplitudeLow.ToString("n2"), greenStyle);
        y += space;
        GUI.Label(new Rect(x, y, labelWidth, height), "Right low amplitude: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), rightMotorAmplitudeLow.ToString("n2"), greenStyle);

        y += 2 * space;
        GUI.Label(new Rect(x, y, labelWidth, height), "Left high amplitude: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), leftMotorAmplitudeHigh.ToString("n2"), greenStyle);
        y += space;
        GUI.Label(new Rect(x, y, labelWidth, height), "Right high amplitude: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), rightMotorAmplitudeHigh.ToString("n2"), greenStyle);

        y += 2 * space;
        GUI.Label(new Rect(x, y, labelWidth, height), "Low frequency: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), lowFrequency.ToString("n2"), greenStyle);
        y += space;
        GUI.Label(new Rect(x, y, labelWidth, height), "High frequency: ", grayStyle);
        GUI.Label(new Rect(x + labelWidth, y, labelWidth, height), highFrequency.ToString("n2"), greenStyle);
    }
}
