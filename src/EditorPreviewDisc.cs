/*
 * Draws a preview disc for one side's notes and turns a pivot to match the editor's timeline time.
 * Update collects that side's notes sorted by time, and CalculateAngles gives each an angle
 * relative to the first note by integrating rotation speed between notes, flipping direction after
 * each Reverse note. TimeToAngle turns the current time into the pivot angle. DrawShapes places
 * the notes near the current time at their angles and animates their size. DrawShapes reads
 * allNotes and anglesFromFirst, which Update rebuilds each frame, so nothing is drawn until Update
 * has found notes.
 */
using Shapes;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class EditorPreviewDisc : ImmediateModeShapeDrawer
{
    [SerializeField]
    private SongEditor songEditor;
    [SerializeField]
    private TimeManager timeManager;
    
    [SerializeField]
    private NoteTimeline timeline;

    [SerializeField]
    private Transform rotationPivot;
    
    [Space]
    [SerializeField]
    private bool rightSide = true;

    [Space]
    [SerializeField, ColorUsage(true, true)]
    private Color noteColor;
    [SerializeField]
    private float noteRadius;
    [SerializeField]
    private float clickRadius;
    [SerializeField]
    private float noteDistance;
    
    
    [SerializeField]
    private float noteAppearTime = 0.25f;
    [SerializeField]
    private float noteGrowTime = 0.15f;
    
    [Space]
    [SerializeField]
    private float holdArcThickness = 0.25f;
    [SerializeField]
    private float holdAngleStartRight = 42f;
    [SerializeField]
    private float holdAngleEndRight = 138f;

    [SerializeField]
    private float holdAngleStartLeft = 222f;
    [SerializeField]
    private float holdAngleEndLeft = 318f;

    
    private float rotationsPerSecond => songEditor.difficultySettings.rotationSpeed;
    private DifficultySettings difficultySettings => songEditor.difficultySettings;

    private TimelineNote[] allNotes;

    
    /// <summary>
    /// The disc turns in the negative direction until the first Reverse note.
    /// </summary>
    private const int startDir = -1;
    
    private Dictionary<TimelineNote, float> anglesFromFirst;
    
    private float offsetAngle;
    
    private float lastAngle;
    private float currentDir;

    void Start()
    {
        // The angle covered in 2 seconds, for example -130° at speed 65; the pivot and every note
        // get this offset, so the view sits two seconds ahead.
        offsetAngle = 2 * rotationsPerSecond * startDir;
        lastAngle = offsetAngle;
        currentDir = startDir;
    }

    void Update()
    {
        NoteSide side = rightSide ? NoteSide.Right : NoteSide.Left;
        allNotes = timeline.notes
            .Where(note => note.side == side)
            .OrderBy(note => note.time).ToArray();

        if (allNotes.Length == 0)
        {
            // With no notes, rotation is simply time times speed.
            float angle = (songEditor.TimelineTime * rotationsPerSecond) * startDir;
            rotationPivot.localRotation = Quaternion.AngleAxis(angle + offsetAngle, Vector3.forward);
            return;
        }

        CalculateAngles(allNotes);
        List<TimelineNote> reverseNotes = allNotes.Where(note => note.type == NoteType.Reverse).ToList();

        // Without Reverse notes the direction never changes, so constant rotation applies.
        if (reverseNotes.Count <= 0)
        {
            float angle = (songEditor.TimelineTime * rotationsPerSecond) * startDir; 
            rotationPivot.localRotation = Quaternion.AngleAxis(angle + offsetAngle, Vector3.forward);
            return;
        }

        int[] dirs = CalculateDirs(reverseNotes);
        float circleAngle = TimeToAngle(songEditor.TimelineTime, reverseNotes, allNotes[0], dirs);

        rotationPivot.localRotation = Quaternion.AngleAxis(circleAngle + offsetAngle, Vector3.forward);

        // The sign of this frame's angle change orients the hold arcs; an unchanged angle counts
        // as -1.
        currentDir = circleAngle > lastAngle ? 1 : -1;

        lastAngle = circleAngle;
    }

    void CalculateAngles(IReadOnlyList<TimelineNote> notes)
    {
        anglesFromFirst = new Dictionary<TimelineNote, float>();
        (int dir, float angle, float timeInSec, bool reverse)[] angles = new (int dir, float angle, float timeInSec, bool reverse)[notes.Count + 1];

        TimelineNote first = notes[0];
        angles[0].angle = 0;
        angles[0].dir = startDir;
        angles[0].reverse = notes[0].type == NoteType.Reverse;
        // Times are taken at appear time, but only differences between notes are used, so the
        // shift cancels out.
        angles[0].timeInSec = first.timeInSec - difficultySettings.noteAppearTime;

        anglesFromFirst.Add(notes[0], angles[0].angle);
        
        for (int i = 1; i < notes.Count; i++)
        {
            // An override angle replaces the integrated angle, but direction still flips after a
            // Reverse note.
            if (notes[i].overrideAngle)
            {
                anglesFromFirst.Add(notes[i], notes[i].newAngle);
                angles[i] = (angles[i - 1].reverse ? angles[i - 1].dir * -1 : angles[i - 1].dir, notes[i].newAngle,
                    notes[i].timeInSec - difficultySettings.noteAppearTime, notes[i].type == NoteType.Reverse);
                continue;
            }
            
            (int dir, float angle, float timeInSec, bool reverse) previousInfo = angles[i - 1];

            // The note following a Reverse note travels the opposite way.
            int lastDir = previousInfo.reverse ? previousInfo.dir * -1 : previousInfo.dir;

            float timeInSec = notes[i].timeInSec - difficultySettings.noteAppearTime;
            float timeDif = timeInSec - previousInfo.timeInSec;

            // At speed 65, with appear times 1.0 and 1.5, previous angle 0 and direction -1, this
            // gives an endAngle of -32.5.
            float dif = difficultySettings.rotationSpeed * timeDif;

            float endAngle = previousInfo.angle + dif * lastDir;

            angles[i].dir = lastDir;
            angles[i].reverse = notes[i].type == NoteType.Reverse;
            
            angles[i].angle = endAngle;
            angles[i].timeInSec = timeInSec;
            
            anglesFromFirst.Add(notes[i], angles[i].angle);
        }
    }

    static int[] CalculateDirs(ICollection<TimelineNote> reverseNotes)
    {
        int[] dirs = new int[reverseNotes.Count];
        for (int i = 0; i < reverseNotes.Count; i++)
        {
            // Yields 1, -1, 1, and so on: after the first Reverse note the disc turns positive,
            // opposite startDir, and after the second it turns negative again.
            dirs[i] = (i % 2 * 2 - 1) * -1;
        }

        return dirs;
    }

    float TimeToAngle(float time, IList<TimelineNote> reverseNotes, TimelineNote firstNote, IReadOnlyList<int> dirs)
    {
        // Before the first Reverse note, rotation is constant from time 0.
        if (time < reverseNotes[0].timeInSec)
            return time * rotationsPerSecond * startDir;
        
        // We know we are past a note
        TimelineNote lastPassedNote = GetLastPassedNote(time, reverseNotes);
        float lastPassedNoteAngle = GetNoteAngle(firstNote, lastPassedNote);
        
        float timeSince = time - lastPassedNote.timeInSec;
        // Continues from the last passed Reverse note's angle. If that note is at 10 s with angle
        // -650, speed 65 and direction +1, then time 11 gives -585.
        return lastPassedNoteAngle + timeSince * rotationsPerSecond * dirs[reverseNotes.IndexOf(lastPassedNote)];
    }

    float GetNoteAngle(TimelineNote firstNote, TimelineNote note)
    {
        // The angle that constant rotation reaches at the first note's time; adding it turns a
        // relative angle into an absolute one.
        float firstNoteAngle = firstNote.timeInSec * rotationsPerSecond * startDir;
        return anglesFromFirst[note] + firstNoteAngle;
    }

    /// <summary>
    /// Returns the latest Reverse note whose time is at or before currentTime. It returns null only
    /// if currentTime precedes the first one, which TimeToAngle rules out beforehand.
    /// </summary>
    private static TimelineNote GetLastPassedNote(float currentTime, IList<TimelineNote> reverseNotes)
    {
        TimelineNote lastPassedNote = null;
        for (int i = 0; i < reverseNotes.Count; i++)
        {
            TimelineNote currentNote = reverseNotes[i];
            if (currentTime >= currentNote.timeInSec)
            {
                lastPassedNote = currentNote;

                if (i == reverseNotes.Count - 1)
                {
                    return currentNote;
                }
            }
            else
            {
                if (lastPassedNote != null)
                {
                    return lastPassedNote;
                }
            }
        }
        
        Debug.LogError("Couldn't find a passed note, this shouldn't happen!");
        return null;
    }

    public override void DrawShapes(Camera cam)
    {
        if (allNotes == null || allNotes.Length == 0)
            return;

        using (Draw.Command(cam))
        {
            Draw.Matrix = this.transform.localToWorldMatrix;

            float currentTime = songEditor.TimelineTime;

            // Shows notes within this component's noteAppearTime (0.25 by default) of the current
            // time, not within the difficulty's value.
            TimelineNote[] visibleNotes = allNotes.Where(note => Mathf.Abs(note.timeInSec - currentTime) < noteAppearTime).ToArray();
            
            TimelineNote firstNote = allNotes[0];
            foreach (TimelineNote note in visibleNotes)
            {
                float noteAngle = GetNoteAngle(firstNote, note) + offsetAngle;

                // Angle 0 is straight up and 90° is to the left.
                float x = noteDistance * -Mathf.Sin(noteAngle * Mathf.Deg2Rad);
                float y = noteDistance * Mathf.Cos(noteAngle * Mathf.Deg2Rad); 
                
                float diff = currentTime - note.timeInSec;

                float radius = noteRadius;
                
                // Grows over noteGrowTime starting noteAppearTime early: with 0.25 and 0.15,
                // radius is 0 at -0.25 s and full at -0.1 s, then stays full until the hit.
                if (diff < -noteGrowTime)
                {
                    float t = Mathf.InverseLerp(-noteAppearTime, -noteAppearTime + noteGrowTime, diff);
                    radius = Mathf.Lerp(0, noteRadius, OutCubic(t));
                }
                else if (diff >= 0)
                {
                    float t = Mathf.InverseLerp(0, noteAppearTime, diff);
                    // After the hit, the note shrinks to 0 over noteAppearTime, starting from
                    // clickRadius, or from noteRadius for hold notes.
                    radius = Mathf.Lerp(note.type == NoteType.HoldStart || note.type == NoteType.HoldEnd ? noteRadius : clickRadius, 0, OutCubic(t));
                }

                Draw.Radius = radius;
                Draw.Color = noteColor;
                
                
                Vector3 notePosition = new Vector3(x, y);

                switch (note.type)
                {
                    case NoteType.Reverse:
                        Draw.Ring(notePosition);
                        break;
                    case NoteType.HoldStart or NoteType.HoldEnd:
                    {
                        using StyleStack stack = Draw.StyleScope;
                        
                        // The style scope opened above restores Draw's thickness when this case
                        // ends, so later notes are unaffected.
                        float thickness = holdArcThickness;
                        if (diff >= 0)
                        {
                            float t = Mathf.InverseLerp(0, noteAppearTime, diff);
                            thickness = Mathf.Lerp(holdArcThickness, 0, OutCubic(t));
                        }
                        Draw.Thickness = thickness;

                        if (note.type == NoteType.HoldStart)
                        {
                            // The arc is turned 90° toward the current spin direction; HoldStart
                            // uses the left angle range and HoldEnd the right.
                            Draw.Arc(notePosition, Quaternion.AngleAxis(noteAngle + 90f * currentDir, Vector3.forward),
                                holdAngleStartLeft * Mathf.Deg2Rad, holdAngleEndLeft * Mathf.Deg2Rad);
                        }
                        else
                        {
                            Draw.Arc(notePosition, Quaternion.AngleAxis(noteAngle + 90f * currentDir, Vector3.forward),
                                holdAngleStartRight * Mathf.Deg2Rad, holdAngleEndRight * Mathf.Deg2Rad);
                        }
                        break;
                    }
                    default:
                        Draw.Disc(notePosition);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Starts fast and ends slow: x = 0.5 gives 0.875.
    /// </summary>
    static float OutCubic(float x)
    {
        return 1 - Mathf.Pow(1 - x, 3);
    }
}
