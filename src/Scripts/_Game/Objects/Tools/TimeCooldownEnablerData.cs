/*
 * Serializable pair of a start time and an end time.
 */
using System;

[Serializable]
public struct TimeCooldownEnablerData
{
    public float startTime;
    public float endTime;
}
