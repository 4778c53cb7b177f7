/*
 * Everlight is allowed once _cooldown game seconds have passed since LastActivationTime; its
 * negative-infinity start lets the first use through.
 */
using UnityEngine;

public class EverlightCooldown : MonoBehaviour
{
    public float _cooldown = 1f;

    public float LastActivationTime { get; set; } = float.NegativeInfinity;

    public bool CanUseEverlight()
    {
        return Time.time - LastActivationTime >= _cooldown;
    }
}
