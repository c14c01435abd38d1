/*
 * Fires timed full-screen flashes during play. Start sorts the configured flashes into a
 * time-ordered queue, and SpawnPrefabs creates a hidden, tinted canvas; both must have run before
 * EventUpdate releases a flash. Each EventUpdate releases at most one flash whose time has passed.
 * It runs a coroutine that jumps the canvas to flashOpacity and fades it back out. FlashConverter
 * stores each flash as a compact "time:duration" string in the event's JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[CreateAssetMenu(fileName = "FlashEvent",
    menuName = "ScriptableObjects/CustomEvents/FlashEvent")]
public class FlashEvent : CustomSongEvent
{
    [AddressablesLoad("Template_FlashCanvas", typeof(CanvasGroup))] [JsonIgnore]
    public CanvasGroup flashCanvas = null;

    public List<Flash> flashes = new List<Flash>();
    public float flashOpacity = 0.6f;
    public Color color = Color.white;

    private CanvasGroup spawnedCanvasGroup;
    private Queue<Flash> flashQueue;
    private Image image;
    
    [Serializable]
    public class Flash
    {
        public float time;
        public float flashDuration = 0.25f;

        /// <summary>
        /// With no SongEditor in the scene this does nothing; otherwise it also resets the duration
        /// to the 0.25 default.
        /// </summary>
        public void CurrentTime()
        {
            var editor = FindObjectOfType<SongEditor>();
            if(editor == null)
                return;
            
            time = editor.TimelineTime;
            flashDuration = 0.25f;
        }
    }

    public override void Start()
    {
        flashQueue = flashes.OrderBy(flash => flash.time).ToQueue();
    }
    
    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        spawnedCanvasGroup = Instantiate(flashCanvas);
        spawnedCanvasGroup.alpha = 0;
        image = spawnedCanvasGroup.GetComponentInChildren<Image>();
        image.color = color;
    }

    public override void EventUpdate(float deltaTime)
    {
        // While SpecialSectionEffects is off, passed flashes stay queued, and once it is on they
        // fire one per update until the queue catches up.
        if (flashQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects) 
            return;

        var time = timeManager.GetCurrentAudioTime();
        var currentFlash = flashQueue.Peek();

        // The strict > means a flash exactly at the current time waits one more update.
        if (time > currentFlash.time)
        {
            FlashCoroutine(currentFlash).Run();
            flashQueue.Dequeue();
        }
    }

    private IEnumerator FlashCoroutine(Flash flash)
    {
        float totalTime = 0;

        spawnedCanvasGroup.alpha = flashOpacity;

        while (totalTime < flash.flashDuration)
        {
            var deltaTime = (float) timeManager.timestampDelta;
            totalTime += deltaTime;

            // Example: duration 0.25 and totalTime 0.125 give x 0.5, eased to 0.25, so alpha is
            // 0.6 lerped a quarter of the way to 0, which is 0.45. Mathf.Lerp clamps t, so a last
            // step that overshoots 1 still yields 0.
            var x = totalTime / flash.flashDuration;
            spawnedCanvasGroup.alpha = Mathf.Lerp(flashOpacity, 0, EaseInQuad(x));
            yield return null;
        }
        yield return new WaitForSeconds(flash.flashDuration);
        
        spawnedCanvasGroup.alpha = 0;
    }

    private static float EaseInQuad(float x) => x * x;

    public void SetFlashesDurations(float duration)
    {
        foreach (var flash in flashes)
        {
            flash.flashDuration = duration;
        }
    }
    
    public void AddAtCurrentTime()
    {
        var songEditor = FindObjectOfType<SongEditor>();
        if(songEditor == null)
            return;
            
        // Builds a new list and assigns it to flashes rather than adding in place; the new flash
        // keeps the 0.25 default duration.
        var list = flashes.ToList();
        list.Add(new Flash {time = songEditor.TimelineTime});
        flashes = list.ToList();
    }
    
    protected override JsonSerializerSettings SerializerSettings()
    {
        var flashSettings = base.SerializerSettings();
        flashSettings.Converters.Add(new FlashConverter());
        return flashSettings;
    }
    
    private class FlashConverter : JsonConverter<Flash>
    {
        public override void WriteJson(JsonWriter writer, Flash value, JsonSerializer serializer)
        {
            // Example output: "12.5:0.25". Invariant formatting keeps the written text independent
            // of the current culture.
            var text = FormattableString.Invariant($"{value.time}:{value.flashDuration}"); 
            writer.WriteValue(text);
        }

        public override Flash ReadJson(JsonReader reader, Type objectType, Flash existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = (string) reader.Value;

            // Blank text yields a flash at time 0 with the 0.25 default duration, while text
            // without ':' throws IndexOutOfRangeException at split[1].
            if(string.IsNullOrWhiteSpace(text))
                return new Flash();
            
            var split = text.Split(':');
            
            var time = split[0].ParseAsFloat();
            var duration = split[1].ParseAsFloat();

            return new Flash
            {
                time = time,
                flashDuration = duration,
            };
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;
    }
}
