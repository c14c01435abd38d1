/*
 * Song event that tints the main camera's background while playback is inside one of its
 * activation windows. The color comes from a gradient sampled by a beat-synced wave. Start sorts
 * the windows into a queue and caches the main camera. EventUpdate opens the head window when its
 * start is reached, closes and drops it at its end, and sets the background color on every update
 * while open. It spawns nothing, and windows are stored in JSON as "start:end" strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System;

[CreateAssetMenuAttribute(fileName = "BackgroundColorSineWaveEvent", menuName = "ScriptableObjects/CustomEvents/BackgroundColorSineWaveEvent")]
public class BackgroundColorSineWaveEvent : CustomSongEvent
{
    public List<Activation> activations;
    [Space]
    public float sineSpeed = 1f;
    public Gradient colorGradient;
    private Queue<Activation> activationQueue;
    private Camera mainCam;
    [NonSerialized]
    private bool activated;

    /// <summary>
    /// Seconds per beat at the song's BPM for that moment; 120 BPM gives 0.5.
    /// </summary>
    float SecondsPerBeat(float currentTime)
    {
        return 60 / timeManager.song.BpmOnTime(currentTime);
    }

    public override void Start()
    {
        activationQueue = activations.OrderBy(activation => activation.startTime).ToQueue();
        mainCam = Camera.main;
        activated = false;
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {

    }

    public override void EventUpdate(float deltaTime)
    {
        if (activationQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects)
        {
            return;
        }

        float currentTime = (float)timeManager.GetCurrentAudioTime();

        // Only the head window is checked, so overlapping windows are handled one after another.
        var activation = activationQueue.Peek();

        // Both boundaries use >=, so a frame exactly at a start or end counts. A window can open
        // and close only on separate updates.
        if (!activated && currentTime >= activation.startTime)
        {
            activated = true;
        }
        else if (activated && currentTime >= activation.endTime)
        {
            activated = false;
            activationQueue.Dequeue();
        }

        // On the update that closes a window, activated is already false, so the background keeps
        // the last color it was given.
        if (activated)
        {
            // t = 1 − |sin(time × sineSpeed / secondsPerBeat)|, which stays in 0 to 1. At 120 BPM
            // with sineSpeed 1, the argument grows by 2 per second. The wave therefore repeats
            // about every 1.57 s, reaching the gradient's end (t = 1) whenever the sine is 0.
            float t = -Mathf.Abs(Mathf.Sin(currentTime * sineSpeed / SecondsPerBeat(currentTime))) + 1;
            mainCam.backgroundColor = colorGradient.Evaluate(t);
        }
    }

    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        settings.Converters.Add(new ActivationConverter());
        return settings;
    }

    [Serializable]
    public class Activation : TimeSection
    {
        public Activation(float startTime, float endTime) : base(startTime, endTime)
        {
        }
    }

    private class ActivationConverter : JsonConverter<Activation>
    {
        public override void WriteJson(JsonWriter writer, Activation value, JsonSerializer serializer)
        {
            var str = FormattableString.Invariant($"{value.startTime}:{value.endTime}");
            writer.WriteValue(str);
        }

        public override Activation ReadJson(JsonReader reader, Type objectType, Activation existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var str = (string)reader.Value;

            if (string.IsNullOrWhiteSpace(str))
            {
                return new Activation(0, 0);
            }

            var split = str.Split(':');

            var startTime = split[0].ParseAsFloat();
            var endTime = split[1].ParseAsFloat();

            return new Activation(startTime, endTime);
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
    }
}
