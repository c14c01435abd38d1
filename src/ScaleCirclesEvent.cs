/*
 * Pulses either disc at authored times by snapping its scale to maxScale and tweening back to 1.
 * SpawnPrefabs wraps each disc in a new parent at the same local position, so the pulse scales the
 * parent and leaves the disc's own transform alone. Start orders the events into a queue and gives
 * each side its own AutoTween from scaleTween.Clone(). Each EventUpdate plays at most one passed
 * event. TimeSection, also defined here, is a start/end pair that other events extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

[CreateAssetMenu(fileName = "ScaleCirclesEvent",
    menuName = "ScriptableObjects/CustomEvents/ScaleCirclesEvent")]
public class ScaleCirclesEvent : CustomSongEvent
{
    [Serializable]
    public class ScaleEvent
    {
        public float time;
        public Side side;

        public ScaleEvent() {}
        public ScaleEvent(float time, Side side)
        {
            this.time = time;
            this.side = side;
        }
        
        public void CurrentTime()
        {
            var editor = FindObjectOfType<SongEditor>();
            if(editor == null)
                return;
            
            time = editor.TimelineTime;
        }
    }
    
    public List<ScaleEvent> scaleTimes;
    public Vector3 maxScale;
    
    public AutoTween scaleTween;
    private AutoTween leftTween;
    private AutoTween rightTween;

    private Queue<ScaleEvent> scaleEventQueue;
    private Transform leftParent;
    private Transform rightParent;
    public override void Start()
    {
        leftTween = scaleTween.Clone();
        // Separate tweens per side let left and right pulses run without sharing one AutoTween
        // object.
        rightTween = scaleTween.Clone();

        scaleEventQueue = scaleTimes.OrderBy(scale => scale.time).ToQueue();
    }

    public void AddLeft()
    {
        var editor = FindObjectOfType<SongEditor>();
        if(editor == null)
            return;
            
        // Appends unsorted; Start restores time order when it builds the queue.
        scaleTimes.Add(new ScaleEvent(editor.TimelineTime, Side.Left));
    }
    
    public void AddRight()
    {
        var editor = FindObjectOfType<SongEditor>();
        if(editor == null)
            return;
            
        scaleTimes.Add(new ScaleEvent(editor.TimelineTime, Side.Right));
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        leftParent = new GameObject("LeftScaleParent").transform;
        leftParent.SetParent(leftDisc.transform.parent);
        // Placing the parent where the disc sits makes the disc's own position the scale pivot.
        leftParent.localPosition = leftDisc.transform.localPosition;
            
        rightParent = new GameObject("RightScaleParent").transform;
        rightParent.SetParent(rightDisc.transform.parent);
        rightParent.localPosition = rightDisc.transform.localPosition;

        // With worldPositionStays set to true, the disc stays where it is on screen while moving
        // under the new parent.
        leftDisc.transform.SetParent(leftParent, true);
        rightDisc.transform.SetParent(rightParent, true);
    }

    public override void EventUpdate(float deltaTime)
    {
        // Events passed while SpecialSectionEffects is off stay queued, and once it is on they
        // play one per update.
        if (scaleEventQueue.Count <= 0 || !PlayerPreferences.SpecialSectionEffects)
            return;

        var time = timeManager.GetCurrentAudioTime();
        var currentScale = scaleEventQueue.Peek();
        
        if (time > currentScale.time)
        {
            ScaleCircle(currentScale);
            scaleEventQueue.Dequeue();
        }
    }

    private void ScaleCircle(ScaleEvent scaleEvent)
    {
        var disc = scaleEvent.side == Side.Left ? leftParent : rightParent;
        var tween = scaleEvent.side == Side.Left ? leftTween : rightTween;
        
        // Snap first, then tween down: the disc jumps to maxScale and eases back to (1,1,1) over
        // tween.time.
        disc.localScale = maxScale;
        tween.Play(disc.LeanScale(Vector3.one, tween.time));
    }

    protected override JsonSerializerSettings SerializerSettings()
    {
        var settings = base.SerializerSettings();
        settings.Converters.Add(new ScaleEventConverter());
        return settings;
    }
    
    public enum Side
    {
        Left, Right
    }
    
    private class ScaleEventConverter : JsonConverter<ScaleEvent>
    {
        public override void WriteJson(JsonWriter writer, ScaleEvent value, JsonSerializer serializer)
        {
            // Writes the side as its enum number, e.g. "12.5:1" for Right at 12.5 s.
            var text = FormattableString.Invariant($"{value.time}:{(int)value.side}"); 
            writer.WriteValue(text);
        }

        public override ScaleEvent ReadJson(JsonReader reader, Type objectType, ScaleEvent existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var text = (string) reader.Value;
            if(string.IsNullOrWhiteSpace(text))
                return new ScaleEvent();
            
            var split = text.Split(':');
            
            var time = split[0].ParseAsFloat();
            // int.Parse throws FormatException on a non-integer side; blank text above gives time
            // 0 and Side.Left.
            var side = int.Parse(split[1]);

            return new ScaleEvent
            {
                time = time,
                side = (Side)side
            };
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;
    }
}

[Serializable]
public class TimeSection
{
    public float startTime;
    public float endTime;

    /// <summary>
    /// StartCurrent and EndCurrent do nothing when no SongEditor is in the scene.
    /// </summary>
    public void StartCurrent()
    {
        var editor = GameObject.FindObjectOfType<SongEditor>();
        if(editor == null)
            return;
            
        startTime = editor.TimelineTime;
    }

    public void EndCurrent()
    {
        var editor = GameObject.FindObjectOfType<SongEditor>();
        if(editor == null)
            return;
            
        endTime = editor.TimelineTime;
    }
    
    /// <summary>
    /// Negative when endTime precedes startTime; nothing here orders the bounds.
    /// </summary>
    public float duration => endTime - startTime;

    /// <summary>
    /// Protected constructors mean only subclasses such as HiddenSection create instances.
    /// </summary>
    protected TimeSection()
    {
    }

    protected TimeSection(float startTime, float endTime)
    {
        this.startTime = startTime;
        this.endTime = endTime;
    }
}
