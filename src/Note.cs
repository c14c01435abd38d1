/*
 * One note on a disc: its time in milliseconds, its type, and its angle from the first note on
 * that side. A private fixed angle replaces the computed angle when the override flag is set.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public struct Note
{
    public float time;
    
    [JsonIgnore] public float timeInSec => time * 0.001f;
    
    public NoteType type;
    public float angleFromFirst;
    
    private bool overrideAngle;
    private float newAngle;
    
    public void SetNewAngle(float newAngle) => this.newAngle = newAngle;
    public void SetOverrideAngle(bool overrideAngle) => this.overrideAngle = overrideAngle;

    public bool OverrideAngle => overrideAngle;
    public float NewAngle => newAngle;
}
