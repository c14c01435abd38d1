/*
 * A stretch of the song marked as special, with its start and end in milliseconds and the same
 * times in seconds.
 */
using System;

[Serializable]
public struct SpecialSection
{
    public float startTime;
    public float endTime;

    public SpecialSection(float startTime, float endTime)
    {
        this.startTime = startTime;
        this.endTime = endTime;
    }
    
    public float startTimeInSec => startTime * 0.001f;
    public float endTimeInSec => endTime * 0.001f;
}
