/*
 * Song event that spawns a band-visualizer prefab and fades its line shapes in and out during time
 * windows. SpawnPrefabs creates the prefab, optionally puts it under the player's root, records
 * the first line's alpha and wires every ScaleToBeat child to the shared audio and time. Start
 * relies on the lines found there: it hides them and queues the fades by start time. EventUpdate
 * then handles one window at a time, fading in after its start and fading out and dequeuing after
 * its end. Windows are saved to JSON as "start:end" strings.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Newtonsoft.Json;

[CreateAssetMenu(fileName = "AudioVisualizerEvent", menuName = "ScriptableObjects/CustomEvents/AudioVisualizerEvent")]
public class AudioVisualizerEvent : CustomSongEvent
{
    public List<Fade> fades;
    [Space]
    [SerializeField]
    [AddressablesLoad("Template_BandVisualizers", typeof(GameObject))]
    private GameObject visualizersPrefab;
    public AutoTween appearTween;
    [SerializeField]
    private bool spawnOnPlayer;
    private GameObject visualizerParent;
    private Shapes.ShapeRenderer[] lines;
    private float startAlpha;
    private Queue<Fade> fadeQueue;
    private bool visible;

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        // Spawns at the prefab's own position with no rotation.
        visualizerParent = Instantiate(visualizersPrefab, visualizersPrefab.transform.position, Quaternion.identity);
        if (spawnOnPlayer)
        {
            // Passing false keeps the local transform, and zeroing localPosition then places the
            // visualizers at the root's origin.
            visualizerParent.transform.SetParent(rightDisc.transform.root, false);
            visualizerParent.transform.localPosition = Vector3.zero;
        }

        lines = visualizerParent.GetComponentsInChildren<Shapes.ShapeRenderer>();
        // The first line's alpha becomes the full-visibility level for every line. With 0.6, for
        // example, all lines fade between 0 and 0.6.
        startAlpha = lines[0].Color.a;

        // Each child that scales to the beat gets the same audio peer and time manager as this
        // event.
        var scaleToBeats = visualizerParent.GetComponentsInChildren<ScaleToBeat>();
        foreach (var scaleToBeat in scaleToBeats)
        {
            scaleToBeat.audioPeer = audioPeer;
            scaleToBeat.timeManager = timeManager;
        }
    }

    public override void Start()
    {
        SetLinesAlpha(0);
        // Sorting lets EventUpdate look only at the head window.
        fadeQueue = fades.OrderBy(fadeout => fadeout.startTime).ToQueue();
        visible = false;
    }

    public override void EventUpdate(float deltaTime)
    {
        // Once all windows are used, or while special section effects are off in player
        // preferences, nothing fades and the queue does not advance.
        if (fadeQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects)
        {
            return;
        }

        var currentTime = timeManager.GetCurrentAudioTime();
        var fadeout = fadeQueue.Peek();

        // A window takes at least two updates. Take a window of 10 to 20: at 10.02 the lines fade
        // in, and at 20.01 they fade out and the next window becomes the head. The comparisons are
        // strict, so a frame exactly on a boundary does nothing.
        if (!visible && currentTime > fadeout.startTime)
        {
            EnableVisualizers();
            visible = true;
        }
        else if (visible && currentTime > fadeout.endTime)
        {
            DisableVisualizers();
            visible = false;
            fadeQueue.Dequeue();
        }
    }

    void EnableVisualizers()
    {
        // The tween runs 0 to 1 over appearTween.time, and each value is mapped to an alpha
        // between 0 and startAlpha.
        var tween = LeanTween.value(visualizerParent, delegate (float val)
        {
            SetLinesAlpha(Mathf.Lerp(0, startAlpha, val));
        }, 0, 1, appearTween.time);

        appearTween.Play(tween);
    }

    void DisableVisualizers()
    {
        // Same duration as the fade-in, mapped from startAlpha down to 0.
        var tween = LeanTween.value(visualizerParent, delegate (float val)
        {
            SetLinesAlpha(Mathf.Lerp(startAlpha, 0, val));
        }, 0, 1, appearTween.time);

        appearTween.Play(tween);
    }

    private void SetLinesAlpha(float a)
    {
        foreach (var line in lines)
        {
            // Only alpha changes; each line keeps its RGB.
            line.Color = line.Color.WithAlpha(a);
        }
    }

    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        settings.Converters.Add(new FadeConverter());
        return settings;
    }

    [Serializable]
    public class Fade : TimeSection
    {
        public Fade(float startTime, float endTime) : base(startTime, endTime)
        {
        }
    }

    private class FadeConverter : JsonConverter<Fade>
    {
        public override void WriteJson(JsonWriter writer, Fade value, JsonSerializer serializer)
        {
            var str = FormattableString.Invariant($"{value.startTime}:{value.endTime}");
            writer.WriteValue(str);
        }

        public override Fade ReadJson(JsonReader reader, Type objectType, Fade existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var str = (string)reader.Value;

            if (string.IsNullOrWhiteSpace(str))
            {
                return new Fade(0, 0);
            }

            var split = str.Split(':');

            var startTime = split[0].ParseAsFloat();
            var endTime = split[1].ParseAsFloat();

            return new Fade(startTime, endTime);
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
