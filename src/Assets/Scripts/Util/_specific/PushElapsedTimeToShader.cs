/*
 * Feeds a material float with the time since the component was last enabled, scaled by
 * _timeModifier and shifted by _offset, advancing in fixed steps.
 */
using UnityEngine;

public class PushElapsedTimeToShader : MonoBehaviour
{
    public float _timeModifier = 1.0f;
    public string _shaderValue = "_ElapsedTime";
    public float _offset;

    private float _elapsedTime = 0.0f;

    private void OnEnable()
    {
        _elapsedTime = 0.0f;
        // Pushes the reset value at once instead of waiting for the first fixed step.
        FixedUpdate();
    }

    private void OnDestroy()
    {
        if (GetComponent<Renderer>() != null)
        { 
            // Renderer.material hands out a per-renderer material copy, which is destroyed
            // together with this component.
            DestroyImmediate(GetComponent<Renderer>().material);
        }
    }

    private void FixedUpdate()
    {
        if (GetComponent<Renderer>().enabled)
        {
            GetComponent<Renderer>().material.SetFloat(_shaderValue, (_elapsedTime * _timeModifier) + _offset);
        }
        _elapsedTime += Time.fixedDeltaTime;
       
    }

}
