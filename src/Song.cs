/*
 * Holds one chart: audio and display data, the notes for each disc, timing points, rotation speed
 * changes, events, and the break and special section lists derived from them.
 * SongSerializerSettings supplies the converters that give notes, colors, vectors and particle
 * systems compact string forms. CalculateNoteAngles sorts both discs by time and turns note timing
 * and speed changes into an angle from the first note. CreateBreaks and
 * CalculateSpecialSectionTimings rebuild their lists from scratch on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

[CreateAssetMenu(fileName = "Song", menuName = "ScriptableObjects/Song", order = 0)]
public class Song : ScriptableObject
{
    public bool unlockedInDemo = false;

    public int leaderboardID;

    public string DisplayName;
    public string Artist;
    public Sprite Thumbnail;
    public string DifficultyName;

    public float PreviewTimeSeconds;
    public Color PreviewColor;
        
    [Space]
    public AudioClip clip;
    public float bpm;
    public DifficultySettings difficultySettings;
    public int firstBeatOffsetInMs;
    public List<TimingPoint> timingPoints = new List<TimingPoint>();
    public int starMultiplier = 1;
    
    [Space, FormerlySerializedAs("notes")]
    public Note[] rightDiscNotes;
    public Note[] leftDiscNotes;
    public List<RotationSpeedChange> rotationSpeedChanges = new List<RotationSpeedChange>();
    
    [Space]
    public SongEvent[] songEvents;
    public CustomSongEvent[] customEvents;
    public SpecialSection[] specialSections;

    public List<Break> breaks;

    /// <summary>
    /// Gap in seconds between consecutive notes above which CreateBreaks adds a break.
    /// </summary>
    public const float minTimeBetweenNotesForBreak = 5f;
    
   
    public static Newtonsoft.Json.JsonSerializerSettings SongSerializerSettings()
    {
        Newtonsoft.Json.JsonSerializerSettings  serializerSettings = new();
        serializerSettings.Converters.Add(new NoteArrayJsonConverter());
        serializerSettings.Converters.Add(new ColorJsonConverter());
        serializerSettings.Converters.Add(new Vector3JsonConverter());
        serializerSettings.Converters.Add(new Vector2JsonConverter());
        serializerSettings.Converters.Add(new SongParticlesJsonConverter());
        return serializerSettings;
    }

    /// <summary>
    /// Lets a song be used wherever a string is expected, yielding its display name.
    /// </summary>
    public static implicit operator string(Song s) => s.DisplayName;

    public float FirstBeatOffsetInSec => firstBeatOffsetInMs * 0.001f;

    /// <summary>
    /// Calculates the time (in seconds) at which note event happen on a specific bar of the song.
    /// </summary>
    /// <param name="bar">The 1-based bar index (1 = first bar).</param>
    /// <returns>Time in seconds when your note event(s) should occur.</returns>
    public float BarToTime(int bar)
    {
        // bars per second, with four beats per bar
        float barsPerSecond = (bpm * (1 / 4f)) / 60;

        // bar-1 = number of bars elapsed since start,
        // dividing by bars per second gives the time in seconds
        return (bar - 1) / barsPerSecond;
    }

    /// <summary>
    /// Walks the timing points in list order, keeping the last bpm whose start is at or before the
    /// given time in seconds, and stops at the first later point, so the list must be sorted. For
    /// example, with points at 10 s (120) and 30 s (150), time 20 gives 120 and time 5 gives the
    /// base bpm.
    /// </summary>
    public float BpmOnTime(float time)
    {
        if (timingPoints.Count == 0)
        {
            return bpm;
        }

        float currentBpm = bpm;
        foreach (TimingPoint timingPoint in timingPoints)
        {
            if (time >= timingPoint.timeInSec)
            {
                currentBpm = timingPoint.bpm;
            }
            else
            {
                return currentBpm;
            }
        }

        return currentBpm;
    }

    /// <summary>
    /// Clears both calculated flags before recalculating; calling CalculateNoteAngles directly
    /// leaves the flags as they are.
    /// </summary>
    public void CalcNoteAngles()
    {
        NoteAngleFlags.RightCalculated = false;
        NoteAngleFlags.LeftCalculated = false;
        CalculateNoteAngles();
    }

    public void CalculateNoteAngles()
    {
        float noteAppearTime = difficultySettings.noteAppearTime;
        // Sorting comes first because angles build up from each note to the next, and the first
        // element is taken as angle zero.
        SortNotes();

        rightDiscNotes = CalculateSideAngles(rightDiscNotes, noteAppearTime);
        leftDiscNotes = CalculateSideAngles(leftDiscNotes, noteAppearTime);
    }

    private void SortNotes()
    {
        // OrderBy is a stable sort, so notes that share a time keep their relative order.
        rightDiscNotes = rightDiscNotes.OrderBy((note) => note.time).ToArray();
        leftDiscNotes = leftDiscNotes.OrderBy((note) => note.time).ToArray();
    }

    /// <summary>
    /// Both discs are combined because either one can hold the last note; a song with no notes has
    /// length zero.
    /// </summary>
    public float Length() // Length of the last SongNote in seconds
    {
        Note[] orderedNotes = rightDiscNotes.Concat(leftDiscNotes).OrderBy((note) => note.time).ToArray();

        if (orderedNotes.Length == 0)
            return 0;

        return orderedNotes.Last().timeInSec;
    }

    public float NoteDensity() // Notes hit per second
    {
        float length = Length();
        if (length <= 0) return 0;
        
        // Rounds to two decimals. For example, 250 notes over 120 seconds gives 2.0833, which
        // rounds to 2.08.
        return Mathf.Round((rightDiscNotes.Length + leftDiscNotes.Length) / length * 100) / 100;
    }

    /// <summary>
    /// Adds the millisecond offset to every event time, and each call shifts the times again, so it
    /// must run only once per set of events.
    /// </summary>
    public void AddOffsetToEvents()
    {
        foreach (SongEvent songEvent in songEvents)
        {
            songEvent.time += firstBeatOffsetInMs;
        }
    }

    /// <summary>
    /// Logs the smallest gap in milliseconds between consecutive notes on each disc; a disc with
    /// fewer than two notes logs positive infinity.
    /// </summary>
    public void CalculateMinNoteDistance()
    {
        float minTime = float.PositiveInfinity;

        List<Note> notesLeft = leftDiscNotes.OrderBy(n => n.time).ToList();
        for (int i = 1; i < notesLeft.Count; i++)
        {
            if (notesLeft[i].time - notesLeft[i - 1].time < minTime)
            {
                minTime = notesLeft[i].time - notesLeft[i - 1].time;
            }
        }
        Debug.Log($"Left min: {minTime}");
        
        
        minTime = float.PositiveInfinity;
        List<Note> notesRight = rightDiscNotes.OrderBy(n => n.time).ToList();
        for (int i = 1; i < notesRight.Count; i++)
        {
            if (notesRight[i].time - notesRight[i - 1].time < minTime)
            {
                minTime = notesRight[i].time - notesRight[i - 1].time;
            }
        }

        Debug.Log($"Right min: {minTime}");
    }

    /// <summary>
    /// Merges runs of special events into single sections, taking events in array order. A section
    /// ends at the next event's time. While the following event is also special and starts within
    /// 50 ms of that end, the end moves to that event's end and the outer index skips it. For
    /// example, special events at 1000 and 5000 followed by a normal one at 9000 give one section
    /// from 1000 to 9000.
    /// </summary>
    public void CalculateSpecialSectionTimings()
    {
        List<SpecialSection> sections = new List<SpecialSection>();
        for (int i = 0; i < songEvents.Length; i++)
        {
            SongEvent songEvent = songEvents[i];

            if (!songEvent.specialSection)
                continue;

            float startTime = songEvent.time;
            float endTime = EndTime(i);

            if (i < songEvents.Length - 1)
            {
                for (int j = i + 1; j < songEvents.Length; j++)
                {
                    if (!songEvents[j].specialSection || Mathf.Abs(endTime - songEvents[j].time) > 50f)
                        break;

                    endTime = EndTime(j);
                    i++;
                }
            }
            
            sections.Add(new SpecialSection(startTime, endTime));
        }

        specialSections = sections.ToArray();
    }

    /// <summary>
    /// The time argument is in seconds while note times are in milliseconds. A hold end left as a
    /// side's first note is dropped, so no side begins with one.
    /// </summary>
    public void DeleteAllNotesBeforeTime(float time)
    {
        leftDiscNotes = leftDiscNotes.OrderBy(note => note.time).Where(note => note.timeInSec >= time).ToArray();
        rightDiscNotes = rightDiscNotes.OrderBy(note => note.time).Where(note => note.timeInSec >= time).ToArray();

        if (leftDiscNotes.Length > 0 && leftDiscNotes[0].type == NoteType.HoldEnd)
            leftDiscNotes = leftDiscNotes.Skip(1).ToArray();
        if (rightDiscNotes.Length > 0 && rightDiscNotes[0].type == NoteType.HoldEnd)
            rightDiscNotes = rightDiscNotes.Skip(1).ToArray();
    }

    public void CreateBreaks()
    {
        // Hold ends sort one millisecond early, so a hold end that shares a time with another note
        // comes before it.
        Note[] notes = rightDiscNotes.Concat(leftDiscNotes).OrderBy(note => note.time - (note.type == NoteType.HoldEnd ? 1 : 0)).ToArray();
        if(breaks == null)
            breaks = new List<Break>();
        else
            breaks.Clear();

        for (int i = 0; i < notes.Length - 1; i++)
        {
            Note current = notes[i];
            // Gaps after a hold start are skipped, so the span of a hold never becomes a break.
            if (current.type == NoteType.HoldStart)
                continue;
            
            Note next = notes[i + 1];

            // For example, notes at 10000 ms and 18000 ms are 8 s apart, which is more than 5,
            // giving a break from 11000 to 16000 ms.
            if (Mathf.Abs(next.timeInSec - current.timeInSec) > minTimeBetweenNotesForBreak)
            {
                // currentTime + 1000, nextTime - 2000 for some more time buffer
                breaks.Add(new Break(current.time + 1000, next.time - 2000));
            }
        }
    }
    
    
    /// <summary>
    /// Calculate the angle from the first note for each note on a disc side 
    /// </summary>
    /// <param name="side"></param>
    /// <param name="noteAppearTime"></param>
    /// <returns>An array of Notes with their calculated angles</returns>
    private Note[] CalculateSideAngles(Note[] side, float noteAppearTime)
    {
        if (side.Length == 0)
        {
            return side;
        }

        // One slot per note, plus a spare; each slot holds the direction sign, the angle, the
        // spawn time, and whether the note is a Reverse note.
        var sideNoteInfo = new (int multiplier, float angle, float spawnTime, bool reversed)[side.Length + 1];
        Note firstNote = side[0];
        // First element
        sideNoteInfo[0].angle = 0;
        // The sign starts at -1, and each Reverse note flips it for the notes that follow.
        sideNoteInfo[0].multiplier = -1;
        sideNoteInfo[0].reversed = side[0].type == NoteType.Reverse;
        sideNoteInfo[0].spawnTime = firstNote.timeInSec - noteAppearTime;
        side[0].angleFromFirst = 0;

        Queue<RotationSpeedChange> rotationChanges = new Queue<RotationSpeedChange>();
        if (!rotationSpeedChanges.IsNullOrEmpty())
        {
            // A fresh queue is built for each side, so both discs see every change. Within a side,
            // each change is used once and then applies to all later notes.
            rotationChanges = new Queue<RotationSpeedChange>(rotationSpeedChanges.OrderBy(change => change.timeInSec).ToArray());
        }
        
        float currentRotationSpeed = difficultySettings.rotationSpeed;
        for (int i = 1; i < side.Length; i++)
        {
            // Get previous note data
            var prevData = sideNoteInfo[i - 1];
            int multiplier = prevData.reversed ? prevData.multiplier * -1 : prevData.multiplier;

            // Calculate the angle between the current note and the first note
            float noteTime = side[i].timeInSec;
            float angle = 0;
            float lastNoteAngle;
            
            // The previous spawn time plus the appear time is the previous note's own time, so
            // rotation is measured from the last note.
            float lastRotationTime = prevData.spawnTime + noteAppearTime;
            
            // Each change between the two notes closes a segment at the old speed. For example, at
            // speed 90 with a change to 180 at 2 s, a previous note at 1 s and this note at 3 s
            // add 90 × 1 + 180 × 1 = 270.
            while (rotationChanges.Count > 0 && noteTime >= rotationChanges.Peek().timeInSec)
            {
                var rotationSpeedChange = rotationChanges.Dequeue();
                angle += currentRotationSpeed * (rotationSpeedChange.timeInSec - lastRotationTime);
                lastRotationTime = rotationSpeedChange.timeInSec;
                currentRotationSpeed = rotationSpeedChange.rotationSpeed;
            }
            
            angle += currentRotationSpeed * (noteTime - lastRotationTime);
            // The rotation is added in the current direction to the previous angle, which may
            // itself be an overridden angle.
            lastNoteAngle = prevData.angle + angle * multiplier;
            
            sideNoteInfo[i].multiplier = multiplier;
            sideNoteInfo[i].reversed = side[i].type == NoteType.Reverse;
            
            ref var newData = ref sideNoteInfo[i];
            // An override replaces the computed angle, and later notes continue from the override.
            newData.angle = side[i].OverrideAngle ? side[i].NewAngle : lastNoteAngle;
            // compute spawn time of the current note
            newData.spawnTime = noteTime - noteAppearTime;

            // Set angle from first note
            side[i].angleFromFirst = sideNoteInfo[i].angle;
        }

        return side;
    }
    private float EndTime(int i)
    {
        if(i == songEvents.Length - 1)
        {
            // The last event ends half a second before the clip ends; the clip length is converted
            // to milliseconds.
            return clip.length * 1000 - 500;
        }

        return songEvents[i + 1].time;
    }
}
