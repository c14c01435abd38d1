/*
 * Song event that instantiates an anaglyph prefab at spawn time. It hands the prefab's
 * AnaglyphToBeat the event's time sections as enabled windows, a strength range from 0 to
 * maxStrength, the material, and the shared scene references, then starts it. Start and
 * EventUpdate are empty, so after SpawnPrefabs this asset does no further work. Sections are saved
 * to JSON as "start:end" strings through a nested converter that SerializerSettings adds to the
 * base settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System;

[CreateAssetMenu(fileName = "AnaglyphSpawnerEvent", menuName = "ScriptableObjects/CustomEvents/AnaglyphSpawnerEvent")]
public class AnaglyphSpawnerEvent : CustomSongEvent
{
    public List<Section> sections;
    [SerializeField]
    [AddressablesLoad("Template_Anaglyph", typeof(GameObject))]
    private GameObject anaglyph;
    [SerializeField]
    [AddressablesLoad("Template_AnaglyphMaterial", typeof(Material))]
    private Material anaglyphMat;
    public float maxStrength = .08f;

    public override void Start()
    {

    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        // AnaglyphToBeat needs at least one window; with no sections the effect never shows.
        if (sections.Count == 0)
        {
            return;
        }
        var anaglyphToBeat = Instantiate(anaglyph).GetComponent<AnaglyphToBeat>();

        anaglyphToBeat.mat = anaglyphMat;
        // Each section becomes one enabled window with the same start and end times, in list
        // order.
        anaglyphToBeat.enabledTimes = sections.Select(section => new AnaglyphToBeat.EnabledTime(section.startTime, section.endTime)).ToArray();
        anaglyphToBeat.strengthMinMax = new Vector2(0, maxStrength);
        // Init is called before Start so the component already holds the references this event
        // received.
        anaglyphToBeat.Init(timeManager, audioPeer, leftDisc, rightDisc, mainCanvas);
        anaglyphToBeat.Start();
    }

    public override void EventUpdate(float deltaTime)
    {

    }

    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        settings.Converters.Add(new SectionConverter());
        return settings;
    }

    [Serializable]
    public class Section : TimeSection
    {
        public Section(float startTime, float endTime) : base(startTime, endTime)
        {
        }
    }

    private class SectionConverter : JsonConverter<Section>
    {
        public override void WriteJson(JsonWriter writer, Section value, JsonSerializer serializer)
        {
            // Invariant formatting keeps "." as the decimal separator, so a section from 1.5 to 3
            // is written as "1.5:3" in any culture.
            var str = FormattableString.Invariant($"{value.startTime}:{value.endTime}");
            writer.WriteValue(str);
        }

        public override Section ReadJson(JsonReader reader, Type objectType, Section existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var str = (string)reader.Value;

            // A null, empty or blank value yields a zero-length section at time 0 instead of a
            // parse.
            if (string.IsNullOrWhiteSpace(str))
            {
                return new Section(0, 0);
            }

            // The text before the first ":" is the start time and the next piece is the end time.
            var split = str.Split(':');

            var startTime = split[0].ParseAsFloat();
            var endTime = split[1].ParseAsFloat();

            return new Section(startTime, endTime);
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
