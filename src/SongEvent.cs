/*
 * One timed entry in a song's event list, in milliseconds, with flags that turn on a background
 * color change, a particle burst or a special section.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class SongEvent
{
    public float time;
    
    [JsonIgnore] public float timeInSec => time * 0.001f;
    
    [Space]
    public bool colorChange;
    public BackgroundColorChange colorChangeEvent;
    
    [Space]
    public bool particles;
    public TimedParticles particlesEvent;
    
    [Space]
    public bool specialSection;
    
    public SongEvent Clone()
    {
        // The copy is shallow: any reference-type fields point to the same objects as the
        // original.
        return (SongEvent) MemberwiseClone();
    }

    /// <summary>
    /// Copies every field from another event onto this instance, so existing references to this
    /// event see the new values.
    /// </summary>
    public void PasteFields(SongEvent copy)
    {
        time = copy.time;
        colorChange = copy.colorChange;
        colorChangeEvent = copy.colorChangeEvent;
        particles = copy.particles;
        particlesEvent = copy.particlesEvent;
        specialSection = copy.specialSection;
    }
}
