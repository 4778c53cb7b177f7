/*
 * Runs the bellows side of the smelter. While an interaction runs, the character's exit input ends
 * it, and the pump input plays the pump animation and adds bellowHeatGainRate to currentHeat, kept
 * within 0..1. Every frame, running or not, heat drops by heatLossRate per second and never goes
 * below zero. Both rates are hidden in the inspector, so they stay zero unless code assigns them.
 */
using UnityEngine;

public class SmelterMinigame : InteractionResponse
{
    [System.Serializable]
    public struct Parameters
    {
        [Tooltip("Pumps the bellows")]
        public ConfigurableInput pumpInput;
        [Tooltip("Leaves the bellows")]
        public ConfigurableInput exitInput;
        public string pumpAnimation;
    }

    public Parameters _parameters;

    [Tooltip("Heat lost per second while the smelter vents")]
    public float ventingLossRate = 0.2f;
    [Tooltip("Progress lost per second by the progress indicator when nothing melts")]
    public float progressVentRate = 0.5f;

    [HideInInspector]
    public float bellowHeatGainRate;
    [HideInInspector]
    public float heatLossRate;

    public float currentHeat { get; private set; }

    private void PumpBellows()
    {
        // For example, 0.95 + 0.1 is clamped to 1.
        currentHeat = Mathf.Clamp01(currentHeat + bellowHeatGainRate);
    }

    protected override void OnInteractionStart()
    {
    }

    protected override void OnInteractionEnd()
    {
    }

    private void Update()
    {
        if (running && interactingCharacter != null)
        {
            // Exit is checked first, so pressing both inputs in the same frame leaves instead of
            // pumping.
            if (_parameters.exitInput != null && _parameters.exitInput.GetInputPositive(interactingCharacter._controller))
            {
                InteractEnd();
            }
            else if (_parameters.pumpInput != null && _parameters.pumpInput.GetInputPositive(interactingCharacter._controller))
            {
                // An empty animation name skips the animation, but the pump still adds heat.
                if (!string.IsNullOrEmpty(_parameters.pumpAnimation))
                {
                    interactingCharacter._animator.Play(_parameters.pumpAnimation);
                }
                PumpBellows();
            }
        }
        // At a rate of 0.05, heat falls by 0.05 each second no matter the frame rate. A heat of
        // 0.02 stops at 0.
        currentHeat = Mathf.Max(0f, currentHeat - heatLossRate * Time.deltaTime);
    }
}
