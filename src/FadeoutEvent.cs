/*
 * Plays timed screen fadeouts during a song: each entry darkens a spawned overlay from clear to
 * maxOpacity over its duration, then snaps to a white flash at flashOpacity that fades to nothing
 * over flashDuration. Start orders the entries by start time into a queue, SpawnPrefabs creates
 * the overlay, and EventUpdate starts an entry's coroutine once the audio time passes its start.
 * Start and SpawnPrefabs must both run before EventUpdate reads the queue and the coroutine writes
 * the overlay. Every running coroutine writes the same canvas group and image, and entries are
 * stored in JSON as compact "start:end:flash" strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;


[CreateAssetMenu(fileName = "FadeoutEvent", menuName = "ScriptableObjects/CustomEvents/FadeoutEvent")]
public class FadeoutEvent : CustomSongEvent
{

    [Serializable]
    public class Fadeout : TimeSection
    {

        /// <summary>
        /// Seconds the white flash takes to fade from flashOpacity to zero; zero skips the fade
        /// loop.
        /// </summary>
        public float flashDuration;

        public Fadeout(float startTime, float endTime) : base(startTime, endTime)
        {
        }
    }

    public List<Fadeout> fadeouts;


    /// <summary>
    /// Alpha the overlay reaches at the end of the dark phase.
    /// </summary>
    public float maxOpacity = 0.9f;
    /// <summary>
    /// Alpha the overlay jumps to when the dark phase ends and the flash begins.
    /// </summary>
    public float flashOpacity = 0.6f;

    [SerializeField, AddressablesLoad("Template_FadeoutCanvas", typeof(CanvasGroup))]
    private CanvasGroup fadeoutCanvas;

    private CanvasGroup spawnedCanvasGroup;

    private Queue<Fadeout> fadeoutQueue;

    private Image image;

    public override void Start()
    {
        fadeoutQueue = fadeouts
            .OrderBy(fadeout => fadeout.startTime)
            .ToQueue();
    }
    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        spawnedCanvasGroup = Instantiate(fadeoutCanvas);
        spawnedCanvasGroup.alpha = 0;

        // The coroutine recolors this cached first Image black for the dark phase and white for
        // the flash.
        image = spawnedCanvasGroup.GetComponentInChildren<Image>();
    }

    public override void EventUpdate(float deltaTime)
    {
        // While the effects setting is off nothing is dequeued, so entries whose start has passed
        // stay queued and start one per call once it is on again.
        if (fadeoutQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects) return;

        var currentTime = timeManager.GetCurrentAudioTime();
        var currentFadeout = fadeoutQueue.Peek();


        // At most one entry starts per call, and it is dequeued only after its coroutine has been
        // started.
        if (currentTime > currentFadeout.startTime)
        {
            FadeoutCoroutine(currentFadeout).Run();
            fadeoutQueue.Dequeue();
        }
    }

    private IEnumerator FadeoutCoroutine(Fadeout fadeout)
    {
        float totalTime = 0;
        spawnedCanvasGroup.alpha = 0;
        image.color = Color.black;
        while (totalTime < fadeout.duration)
        {
            var deltaTime = (float)timeManager.timestampDelta;
            totalTime += (deltaTime);

            // Mathf.Lerp clamps t to 0..1, so an overshooting last step still ends at maxOpacity;
            // e.g. maxOpacity 0.9, duration 2 and 1 s elapsed give alpha 0.45.
            spawnedCanvasGroup.alpha = Mathf.Lerp(0, maxOpacity, totalTime / (fadeout.duration));
            yield return null;
        }

        totalTime = 0;
        spawnedCanvasGroup.alpha = flashOpacity;
        image.color = Color.white;
        while (totalTime < fadeout.flashDuration)
        {
            var deltaTime = (float)timeManager.timestampDelta;
            totalTime += (deltaTime);

            spawnedCanvasGroup.alpha = Mathf.Lerp(flashOpacity, 0, totalTime / (fadeout.flashDuration));
            yield return null;
        }

        spawnedCanvasGroup.alpha = 0;
    }


    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        // Added on top of the base settings so Fadeout entries are written and read in the string
        // form below.
        settings.Converters.Add(new FadeoutConverter());

        return settings;
    }

    class FadeoutConverter : JsonConverter<Fadeout>
    {
        public override void WriteJson(JsonWriter writer, Fadeout value, JsonSerializer serializer)
        {
            // Invariant culture keeps '.' as the decimal mark, so start 1.5, end 3, flash 0.25
            // becomes "1.5:3:0.25" and ':' stays a clear separator.
            var toWrite = FormattableString.Invariant($"{value.startTime}:{value.endTime}:{value.flashDuration}");

            writer.WriteValue(toWrite);
        }

        public override Fadeout ReadJson(JsonReader reader, Type objectType, Fadeout existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var val = (string)reader.Value;

            // Null or blank values become an empty section at 0 with a zero flash duration.
            if (string.IsNullOrWhiteSpace(val))
                return new Fadeout(0, 0);

            // Only the first three parts are read; a value with fewer than three throws
            // IndexOutOfRangeException.
            var parsed = val.Split(':');

            var startTime = parsed[0].ParseAsFloat();
            var endTime = parsed[1].ParseAsFloat();
            var flashDuration = parsed[2].ParseAsFloat();

            return new Fadeout(startTime, endTime)
            {
                flashDuration = flashDuration
            };
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;
    }

}
