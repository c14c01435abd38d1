using System;
using UnityEngine;

/// <summary>
/// The song clock. Play starts a lead-in of preStartTime seconds (negative song time), then plays
/// the clip on the AudioSource and follows the audio clock. The player's calibrated global offset
/// shifts the time that the game reads.
/// </summary>
[DefaultExecutionOrder(-100)]
[RequireComponent(typeof(AudioSource))]
public class TimeManager : MonoBehaviour
{
    public Song song;
    public bool playOnAwake = true;
    public float preStartTime = 2f;
    [SerializeField] private AudioSource source;

    public event Action OnStartPlaying;
    public event Action OnStopPlaying;

    public float sourceStartTime;
    public double timestampDelta;
    public int offsetInMs;

    private double leadIn;
    private double lastAudioTime;
    private double stoppedAt;
    private bool running;

    public bool HasStarted { get; private set; }
    public bool IsPaused { get; private set; }
    public bool IsSourcePlaying => source.isPlaying;
    public float DspUpdatePeriod => Time.fixedDeltaTime;

    public float SongPitch
    {
        get => source.pitch;
        set => source.pitch = value;
    }

    private void Awake()
    {
        if (source == null)
            source = GetComponent<AudioSource>();
        source.playOnAwake = false;
        offsetInMs = GlobalOffset.OffsetMs;
    }

    private void Start()
    {
        if (source.clip == null && song != null)
            SetClip();
        if (!playOnAwake || source.clip == null)
            return;

        InitTime(0);
        Play();
    }

    public void SetClip(AudioClip clip = null)
    {
        source.clip = clip != null ? clip : song.clip;
    }

    /// <summary>Sets the clock to start at startTime (seconds of song time) after the lead-in.</summary>
    public void InitTime(float startTime)
    {
        source.Stop();
        running = false;
        HasStarted = false;
        IsPaused = false;
        sourceStartTime = startTime / SongPitch;
        leadIn = preStartTime;
        offsetInMs = GlobalOffset.OffsetMs;
        lastAudioTime = GetCurrentAudioTime();
        timestampDelta = 0;
    }

    public void Play()
    {
        running = true;
        IsPaused = false;
        OnStartPlaying?.Invoke();
    }

    public void Stop()
    {
        running = false;
        HasStarted = false;
        source.Stop();
        OnStopPlaying?.Invoke();
    }

    /// <summary>Pauses the clock and keeps its place, so Unpause goes on from there.</summary>
    public void Pause()
    {
        IsPaused = true;
        if (HasStarted && source.isPlaying)
            sourceStartTime = source.time / SongPitch;
        source.Pause();
        OnStopPlaying?.Invoke();
    }

    public void Unpause()
    {
        IsPaused = false;
        running = true;
        if (HasStarted)
        {
            if (source.isPlaying || source.time > 0) source.UnPause();
            else source.Play();
            source.time = sourceStartTime * SongPitch;
        }
        OnStartPlaying?.Invoke();
    }

    /// <summary>Moves the clock to the given time, in seconds of audio divided by the pitch.</summary>
    public void SetStartTime(float seconds)
    {
        sourceStartTime = seconds;
        stoppedAt = seconds * SongPitch;
        if (HasStarted)
            source.time = seconds * SongPitch;
        lastAudioTime = GetCurrentAudioTime();
    }

    /// <summary>Seconds of song time: negative during the lead-in, then the audio's time.</summary>
    public double GetCurrentAudioTime()
    {
        double time;
        if (!HasStarted)
            time = sourceStartTime * SongPitch - leadIn;
        else if (source.isPlaying || IsPaused)
            time = source.time;
        else
            time = stoppedAt;

        // The calibration stores beat minus press: a late player's negative offset sets the clock back.
        return time + offsetInMs * 0.001;
    }

    private void Update()
    {
        if (running && !IsPaused)
        {
            if (!HasStarted)
            {
                leadIn -= Time.unscaledDeltaTime * SongPitch;
                if (leadIn <= 0)
                {
                    HasStarted = true;
                    source.Play();
                    source.time = sourceStartTime * SongPitch + (float)-leadIn;
                    leadIn = 0;
                }
            }
            else if (source.isPlaying)
            {
                stoppedAt = source.time;
            }
            else if (source.clip != null)
            {
                stoppedAt = source.clip.length;
                running = false;
                OnStopPlaying?.Invoke();
            }
        }

        double now = GetCurrentAudioTime();
        timestampDelta = now - lastAudioTime;
        lastAudioTime = now;
    }
}
