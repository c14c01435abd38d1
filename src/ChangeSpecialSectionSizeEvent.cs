/*
 * Song event that sets the SpecialSectionManager's maxSizeMultiplier to scheduled values as
 * playback reaches each change's start time. Start sorts the changes into a queue and finds the
 * manager in the scene. EventUpdate applies and drops the head change once its time has come.
 * Changes are stored in JSON as "startTime:size" strings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Newtonsoft.Json;
using System;

[CreateAssetMenu(fileName = "ChangeSpecialSectionSizeEvent", menuName = "ScriptableObjects/CustomEvents/ChangeSpecialSectionSizeEvent")]
public class ChangeSpecialSectionSizeEvent : CustomSongEvent
{
    public List<Change> changes;
    private Queue<Change> changeQueue;

    private SpecialSectionManager specialSectionManager;

    public override void Start()
    {
        changeQueue = changes.OrderBy(change => change.startTime).ToQueue();
        specialSectionManager = FindObjectOfType<SpecialSectionManager>();
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {

    }

    public override void EventUpdate(float deltaTime)
    {
        // While special section effects are off, pending changes wait in the queue and are applied
        // once the setting is back on.
        if (changeQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects)
        {
            return;
        }

        float currentTime = (float)timeManager.GetCurrentAudioTime();

        var change = changeQueue.Peek();

        // Only one change is applied per update. Two changes that are both due take two frames,
        // and the later one's size is what remains.
        if (currentTime >= change.startTime)
        {
            ChangeSpecialSectionSize(change.size);
            changeQueue.Dequeue();
        }
    }

    /// <summary>
    /// This asset never restores an earlier multiplier; the last applied size stays.
    /// </summary>
    private void ChangeSpecialSectionSize(float size)
    {
        specialSectionManager.maxSizeMultiplier = size;
    }

    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        settings.Converters.Add(new ChangeConverter());
        return settings;
    }

    [Serializable]
    public class Change
    {
        public float startTime;

        /// <summary>
        /// Copies the SongEditor's current timeline time into startTime when a SongEditor exists in
        /// the scene; otherwise startTime is left as it was.
        /// </summary>
        public void StartCurrent()
        {
            SongEditor songEditor = FindObjectOfType<SongEditor>();

            if (songEditor != null)
            {
                this.startTime = songEditor.TimelineTime;
            }
        }

        /// <summary>
        /// This default also applies to a change read from a blank JSON value.
        /// </summary>
        public float size = .96f;
    }

    private class ChangeConverter : JsonConverter<Change>
    {
        public override void WriteJson(JsonWriter writer, Change value, JsonSerializer serializer)
        {
            // A change at 12.5 with size 0.9 is written as "12.5:0.9", always with "." as the
            // decimal separator.
            var str = FormattableString.Invariant($"{value.startTime}:{value.size}");
            writer.WriteValue(str);
        }

        public override Change ReadJson(JsonReader reader, Type objectType, Change existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var str = (string)reader.Value;

            if (string.IsNullOrWhiteSpace(str))
            {
                // A blank value gives a change at time 0 with the default size.
                return new Change();
            }

            var split = str.Split(':');

            var startTime = split[0].ParseAsFloat();
            var size = split[1].ParseAsFloat();

            return new Change() { startTime = startTime, size = size };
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
