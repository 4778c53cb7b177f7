/*
 * A serializable float interval with inclusive bounds that can also hand out a random value
 * between them, plus an attribute holding inspector limits.
 */
using System;
using UnityEngine;

[Serializable]
public struct ValueRange
{
    public float start;
    public float end;

    /// <summary>
    /// Uses the float overload of UnityEngine.Random.Range, so either bound can be returned.
    /// </summary>
    public float random => UnityEngine.Random.Range(start, end);

    public bool Contains(float value) => value >= start && value <= end;

    public ValueRange(float start, float end)
    {
        this.start = start;
        this.end = end;
    }
}

// Inspector limits of a value, as Range: no effect while playing.
public class ValueRangeAttribute : PropertyAttribute
{
    public readonly float min;
    public readonly float max;

    public ValueRangeAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
