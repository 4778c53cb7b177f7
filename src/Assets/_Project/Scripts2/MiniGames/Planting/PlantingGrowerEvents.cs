/*
 * Forwards the grower's GrowthStarted and GrowthFinished C# events to the TransformationStarted
 * and TransformationCompleted UnityEvents, which Unity serializes and shows in the Inspector.
 * Forwarding happens only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlantingGrowerEvents : MonoBehaviour {

    public PlantingMinigameGrower _grower;                
	void OnEnable () {
        _grower.GrowthStarted += TransformationStartedCallback;
        _grower.GrowthFinished += TransformationFinishedCallback;
	}

    void OnDisable()
    {
         _grower.GrowthStarted -= TransformationStartedCallback;
        _grower.GrowthFinished -= TransformationFinishedCallback;
    }

    void TransformationFinishedCallback()
    {
        if (TransformationCompleted != null)
        {
            TransformationCompleted.Invoke();
        }
    }

    void TransformationStartedCallback()
    {
        if (TransformationStarted != null)
        {
            TransformationStarted.Invoke();
        }
    }

    public UnityEvent TransformationStarted;
    public UnityEvent TransformationCompleted;

    /// <summary>
    /// Only fills an empty _grower, taking the grower on the same GameObject; an assigned grower is
    /// never replaced.
    /// </summary>
    void OnValidate()
    {
        if (_grower != null)
        {
            return;
        }

        PlantingMinigameGrower grower = GetComponent<PlantingMinigameGrower>();
        if (_grower != grower)
        {
            _grower = grower;
        }
    }
}
