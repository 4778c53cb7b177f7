using System;

// A range of hours of the day, from start to end, possibly across midnight (see ScheduleManager).
[Serializable]
public struct TimeRange
{
    public float start;
    public float end;

    public TimeRange(float start, float end)
    {
        this.start = start;
        this.end = end;
    }
}
