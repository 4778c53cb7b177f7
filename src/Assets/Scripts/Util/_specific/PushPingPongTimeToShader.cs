/*
 * Drives a material float back and forth over time; elapsed time only advances while enabled and
 * is never reset, so re-enabling resumes from where it stopped.
 */
using UnityEngine;

public class PushPingPongTimeToShader : MonoBehaviour
{
    public float _pingPongLength = 1.0f;
    public float _timeModifier = 1.0f;
    public string _shaderValue = "_ShoreTreshold";
    public bool _useSmoothstep = true;

    private float _elapsedTime = 0.0f;

    private void OnDestroy()
    {
        if (GetComponent<Renderer>() != null)
        {
            DestroyImmediate(GetComponent<Renderer>().material);
        }
    }

    private void FixedUpdate()
    {
        // With smoothstep the ping-pong runs over 0..1 and SmoothStep stretches it to
        // 0.._pingPongLength with eased turns: elapsed 1.5 gives PingPong 0.5, and with length 2
        // SmoothStep yields 1. Without it the ping-pong runs over 0.._pingPongLength directly.
        float newTime = Mathf.PingPong(_elapsedTime * _timeModifier, _useSmoothstep ? 1.0f : _pingPongLength );

        if(_useSmoothstep)
        {
            newTime = Mathf.SmoothStep(0, _pingPongLength, newTime);
        }

        if (GetComponent<Renderer>().enabled)
        {
            GetComponent<Renderer>().material.SetFloat(_shaderValue, newTime);
        }
        _elapsedTime += Time.fixedDeltaTime;
    }
}
