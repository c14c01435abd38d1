/*
 * Starts a song partway through for previewing. Init runs the base setup and sets each cursor's
 * angle to where it would be at startTime. It then moves the TimeManager to startTime with
 * auto-play off, and Start plays it. A side's angle comes from accumulating the rotation speed up
 * to startTime, with the direction flipping at each Reverse note in refSong.
 */
using System.Linq;
using UnityEngine;
using Utils;

[CreateAssetMenu(fileName = "CustomEvent", menuName = "ScriptableObjects/CustomEvents/PreviewEvent")]
public class PreviewModeEvent : CustomSongEvent
{
    public Song refSong;
    public float startTime;
    
    /// <summary>
    /// Shared by CalculateAngle and TimeToAngle. Each CalculateAngle call overwrites it with its
    /// side's direction before TimeToAngle reads it, so the two sides must be computed one after
    /// the other.
    /// </summary>
    private int startDir = -1;
    private float rotationsPerSecond => timeManager.song.difficultySettings.rotationSpeed;
    float preStartOffset;

    public override void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, Canvas _mainCanvas)
    {
        base.Init(_timeManager, _audioPeer, _leftDisc, _rightDisc, _mainCanvas);

        SetStartAngles();

        timeManager.playOnAwake = false;
        timeManager.InitTime(startTime);
        timeManager.SetStartTime(startTime);
    }

    public override void Start() => timeManager.Play();

    private void SetStartAngles()
    {
        float CalculateAngle(System.Collections.Generic.IEnumerable<Note> side, RotationManager sideRotationManager)
        {
            var reverseNotes = side
                .Where(note => note.type == NoteType.Reverse)
                .OrderBy(note => note.time).ToList();
            
            startDir = sideRotationManager.dir;
            
            var dirs = new int[reverseNotes.Count];

            for (int i = 0; i < reverseNotes.Count; i++)
            {
                // Directions alternate, starting with the opposite of startDir: with startDir 1,
                // dirs is -1, 1, -1, and so on.
                dirs[i] = ((i % 2) * 2 - 1) * startDir;
            }

            preStartOffset = timeManager.preStartTime * rotationsPerSecond * startDir;
            
            return TimeToAngle(startTime, reverseNotes, dirs);
        }

        void SetRotator(CursorRotator rotator, float angle)
        {
            rotator.TrySetOffsetAngle();
            rotator.currentAngle = angle;
        }
        
        var rightAngle = CalculateAngle(refSong.rightDiscNotes, rightDisc.GetComponent<RotationManager>());
        var leftAngle = CalculateAngle(refSong.leftDiscNotes, leftClicker.GetComponent<RotationManager>());
        
        SetRotator(rightDisc.GetComponentInChildren<CursorRotator>(), rightAngle);
        SetRotator(leftDisc.GetComponentInChildren<CursorRotator>(), leftAngle);
    }
    
    float TimeToAngle(float time, System.Collections.Generic.IList<Note> reverseNotes, System.Collections.Generic.IReadOnlyList<int> dirs)
    {
        var firstAngle = 0f;
        
        // Before the first reverse, or when there is none, the angle is linear: time 10,
        // rotationsPerSecond 0.5 and startDir 1 give 5.
        if (reverseNotes.Count > 0 && time >= reverseNotes[0].timeInSec)
        {
            var firstNote = timeManager.song.rightDiscNotes.OrderBy(note => note.time).First();
            firstAngle = firstNote.timeInSec * rotationsPerSecond * startDir;

            var lastReverseNote = GetLastPassedNote(time, reverseNotes);

            var angleFromPreviousReverse = lastReverseNote.angleFromFirst + firstAngle;
            
            var timeSinceReverse = time - lastReverseNote.timeInSec;

            // Example: the last reverse is at 8 s with angleFromFirst 3, the first right note at 2
            // s gives firstAngle 1, and the dirs entry is -1. At time 10 the result is 3 + 1 + 2 ×
            // 0.5 × -1 = 3.
            return angleFromPreviousReverse + timeSinceReverse * rotationsPerSecond * dirs[reverseNotes.IndexOf(lastReverseNote)];
        }
        
        return time * rotationsPerSecond * startDir;
    }
    
    private static Note GetLastPassedNote(float currentTime, System.Collections.Generic.IEnumerable<Note> reverseNotes)
    {
        Note? lastPassedNote = null;
        
        // Expects ascending times and returns the last note at or before currentTime, stopping at
        // the first later note.
        foreach (var note in reverseNotes)
        {
            if (currentTime >= note.timeInSec)
            {
                lastPassedNote = note;
            }
            else if (lastPassedNote.HasValue)
            {
                return lastPassedNote.Value;
            }
        }

        if (lastPassedNote.HasValue)
            return lastPassedNote.Value;

        // Reached only when no note has been passed; a default Note is returned.
        Debug.LogError("Couldn't find a passed note, this shouldn't happen!");
        return new Note();
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
    }

    public override void EventUpdate(float deltaTime)
    {
    }
}
