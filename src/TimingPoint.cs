/*
 * A tempo change: the bpm that applies from its time in milliseconds onward, with that time also
 * given in seconds.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class TimingPoint
{
    public float time;
    public float bpm;
    
    public TimingPoint(float time, float bpm)
    {
        this.time = time;
        this.bpm = bpm;
    }
    
    [JsonIgnore]
    public float timeInSec => time * 0.001f;
}
