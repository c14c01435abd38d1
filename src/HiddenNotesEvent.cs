/*
 * Hides notes that fall inside authored time sections. Start subscribes to both spawners'
 * OnNoteSpawned. For each spawned note other than a hold start, the handler attaches a
 * HiddenNoteBehaviour and calls FadeOut when the note's due time lies in a section. SpawnPrefabs
 * and EventUpdate do nothing, so all the work happens in the spawn callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "HiddenNotesEvent", 
    menuName = "ScriptableObjects/CustomEvents/HiddenNotesEvent")]
public class HiddenNotesEvent : CustomSongEvent
{
    public List<HiddenSection> hiddenSections;

    public LeanTweenType dissapearTweenType;
    public float dissapearTimeMultiplier = 0.9f;

    private float dissapearTime;
    

    public override void Start()
    {
        // Example: noteAppearTime 1.2 with the 0.9 multiplier gives a 1.08 second fade.
        dissapearTime = timeManager.song.difficultySettings.noteAppearTime 
                        * dissapearTimeMultiplier;
        
        leftSpawner.OnNoteSpawned += TryAttachToNote;
        rightSpawner.OnNoteSpawned += TryAttachToNote;
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        
    }

    public override void EventUpdate(float deltaTime)
    {
        
    }

    private void TryAttachToNote(GameObject noteGameobject, NoteType type)
    {
        if(type == NoteType.HoldStart)
            return;
        
        if (!noteGameobject.TryAddComponent(out HiddenNoteBehaviour component))
        {
            // The fields are set before Init because Init reads timeManager for hold bodies.
            component.dissapearTweenType = dissapearTweenType;
            component.dissapearTime = dissapearTime;
            component.timeManager = timeManager;
            component.Init();
        }

        // Estimates when the note is due as the current time plus the time a note is shown before
        // its hit. Example: at 9.5 with appear time 1, a section from 10 to 20 contains 10.5, so
        // the note fades. The section end is exclusive.
        var noteTime = timeManager.GetCurrentAudioTime() + timeManager.song.difficultySettings.noteAppearTime;
        var section = hiddenSections.FirstOrDefault(section => 
            noteTime >= section.startTime && noteTime < section.endTime);
        
        if(section != null)
            component.FadeOut();
    }
    
    [Serializable]
    public class HiddenSection : TimeSection
    {
        public HiddenSection(float startTime, float endTime) : base(startTime, endTime) {}
    }
    
    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        settings.Converters.Add(new HiddenSectionConverter());
        return settings;
    }
    
    private class HiddenSectionConverter : JsonConverter<HiddenSection>
    {
        public override void WriteJson(JsonWriter writer, HiddenSection value, JsonSerializer serializer)
        {
            var text = FormattableString.Invariant($"{value.startTime}:{value.endTime}"); 
            writer.WriteValue(text);
        }

        public override HiddenSection ReadJson(JsonReader reader, Type objectType, HiddenSection existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = (string) reader.Value;
            // A blank entry becomes a 0 to 0 section, which no note time can match because the
            // range is half-open.
            if(string.IsNullOrWhiteSpace(text))
                return new HiddenSection(0, 0);
            
            var split = text.Split(':');
            
            var time = split[0].ParseAsFloat();
            var endTime = split[1].ParseAsFloat();

            return new HiddenSection(time, endTime);
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;
    }
}
