using System;
using UnityEngine;

public class Metronome : MonoBehaviour
{
    [SerializeField] private SongEditor       songEditor;
    [SerializeField] private TimeManager      timeManager;
    [SerializeField] private TimingPointManager timingPointManager;

    [SerializeField] private AudioSfx         metronomeHigh;
    [SerializeField] private AudioSfx         metronomeLow;
    
    [Space]
    public bool metronomeEnabled = true;

    [SerializeField] private float maxNormalisedTimeAfterBeat = 0.3f;
    
    private float timeSinceLastBeat;

    private void OnEnable()
    {
        // Forcefully enable the metronome clock to "tick"
        timeSinceLastBeat = 999;
    }

    private void Update()
    {
        if (songEditor.paused)
            return;
        
        if (metronomeEnabled)
        {
            float tTime = timingPointManager.TimingPointTime;
            float secondsPerBeat = 60f / timingPointManager.CurrentBpm;
            
            // Time buffer to prevent duplicate metronome ticks
            if (timeSinceLastBeat > secondsPerBeat * 0.9f)
            {
                float snappedTime = SnapValue(tTime, secondsPerBeat);
                // The current time is supposed to be after a beat
                if (tTime >= snappedTime && Mathf.Abs(tTime - snappedTime) / timeManager.SongPitch < maxNormalisedTimeAfterBeat * secondsPerBeat)
                {
                    // It's always a 1/4 snap, therefore to figure out if the beat is a major one (all notes are on the beat)
                    // we check if the time is equal to the beats snapped to 1/1 (levels)
                    float snappedTimeToMeasure      = SnapValue(tTime, secondsPerBeat * 4);
                    bool  snappedTimeIsEqual = Math.Abs(snappedTime - snappedTimeToMeasure) < 0.1f;
                    TickMetronome(snappedTimeIsEqual);
                }
            }
            timeSinceLastBeat += (float)timeManager.timestampDelta;
        }
    }

    private void TickMetronome(bool major)
    {
        timeSinceLastBeat = 0;
        if (major)
            metronomeHigh.Play();
        else
            metronomeLow.Play();
    }

    public void ToggleMetronome(bool on)
    {
        metronomeEnabled = on;
    }

    private static float SnapValue(float value, float step)
    {
        return Mathf.Round(value / step) * step;
    }
}
