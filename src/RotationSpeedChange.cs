/*
 * A point in milliseconds where disc rotation switches to a new speed. CurrentTime moves the point
 * to the audio time of the TimeManager found in the scene.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Utils;


[Serializable]
public class RotationSpeedChange
{
    public float time;
    public float rotationSpeed;
    
    public RotationSpeedChange(float time, float rotationSpeed)
    {
        this.time = time;
        this.rotationSpeed = rotationSpeed;
    }

    public void CurrentTime()
    {
        // The audio time is scaled by 1000 to match the millisecond time field, and then rounded.
        time = (float)GameObject.FindObjectOfType<TimeManager>().GetCurrentAudioTime() * 1000f;
        
        time = time.Round();
    }
    
    [JsonIgnore]
    public float timeInSec => time * 0.001f;
}
