/*
 * A gap in play, stored as start and end times in milliseconds, with the same times also given in
 * seconds.
 */
using System;

[Serializable]
public struct Break
{
    public float startTime;
    public float endTime;

    public Break(float startTime, float endTime)
    {
        this.startTime = startTime;
        this.endTime = endTime;
    }
    
    public float startTimeInSec => startTime * 0.001f;
    public float endTimeInSec => endTime * 0.001f;
}
