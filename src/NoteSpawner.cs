/*
 * Spawns one disc's notes from the song chart ahead of their hit time and despawns them when they
 * are clicked. Start records the chord times shared by both discs, then queues this disc's notes
 * by time. Each Update spawns the front note once the audio is within noteAppearTime of it. The
 * note is placed at its angle from the first note plus a baseline angle that is fixed when the
 * first note appears. Spawned objects and their notes sit in two parallel queues. Each click
 * raises notesToDiscard, and Update pops one pair per frame, despawning it with particles and any
 * chord indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lean.Pool;
using UnityEngine;
using UnityEngine.Serialization;
using UnityTemplateProjects;
using Random = UnityEngine.Random;

public class NoteSpawner : MonoBehaviour
{
    [SerializeField] private DiscController discController;
    [SerializeField] private TimeManager songTimeManager;
    [SerializeField] private RotationManager rotationManager;
    [SerializeField] private NoteClicker noteClicker;

    [SerializeField, FormerlySerializedAs("cursor")]
    private Transform cursorRotation;

    [SerializeField] private Transform noteSpawnParent;

    [Space]
    [SerializeField] private Transform notePrefab;

    [SerializeField] private Transform reverseNotePrefab;
    [SerializeField] private Transform holdStartPrefab;
    [SerializeField] private Transform holdBodyPrefab;
    [SerializeField] private Transform holdEndPrefab;
    [SerializeField] private Transform chordNoteIndicator;

    [Space]
    [SerializeField] private ParticleSystem noteClickParticles;

    private Queue<Note> unspawnedNoteQueue;
    private Queue<GameObject> spawnedNoteGameobjects;
    private Queue<Note> spawnedNotes;
    private CursorRotator cursorRotator;

    /// <summary>
    /// Lead time in seconds between a note appearing and its hit time. With a base of 2, Easy gives 3
    /// and Rough gives 1.5; Easy wins if both are active.
    /// </summary>
    private float noteAppearTime =>
        GameModifiers.Easy ? difficultySettings.noteAppearTime * GameModifiers.EasyTimingScale :
        GameModifiers.Rough ? difficultySettings.noteAppearTime * GameModifiers.RoughTimingScale : difficultySettings.noteAppearTime;

    //The starting angle of the first note
    private float startingAngle;

    //The starting angle of the first note prior to being clamped.
    private float startingUnclampedAngle;

    //The number of notes to discard from this table (when the player has clicked a note on the other table, remove
    //the same note from this table)
    private int notesToDiscard;

    private DifficultySettings difficultySettings => song.difficultySettings;
    private Song song => songTimeManager.song;

    private bool isFirstNote = true;
    /// <summary>
    /// The rotation direction in force after the last spawned note; each reverse note flips it for
    /// that note and every later one.
    /// </summary>
    private int lastDir = -1;

    public event Action<Transform> OnClickParticlesSpawn;
    public event Action<GameObject, NoteType> OnNoteSpawned;

    private void Start()
    {
        CreateChordNotes(song.leftDiscNotes, song.rightDiscNotes);
        // The notes are sorted by time because Update only ever looks at the front of the queue.
        var notes = (discController.rightDisc ? song.rightDiscNotes : song.leftDiscNotes).OrderBy(
            note => note.timeInSec);
        unspawnedNoteQueue = new Queue<Note>(notes);

        spawnedNoteGameobjects = new Queue<GameObject>();

        spawnedNotes = new Queue<Note>();

        // A click only raises a counter; the despawn itself happens in Update, one note per frame.
        noteClicker.OnNoteDequeued += CountClick;
        isFirstNote = true;

        cursorRotator = cursorRotation.GetComponentInChildren<CursorRotator>();
    }

    //Mark the times of notes that occur on both the left and right disc as chord notes
    private void CreateChordNotes(Note[] leftNotes, Note[] rightNotes)
    {
        // A left note, other than a hold end, is a chord when any right note that is not a hold
        // end lies within 5 of its time. Both its time and the first such right note's time are
        // stored, so IsChordNote can find either note by exact time.
        chordNotes = new HashSet<float>();
        foreach (var leftNote in leftNotes)
        {
            if (leftNote.type is not NoteType.HoldEnd)
            {
                var time = leftNote.time;
                if (rightNotes.Any(note => note.type != NoteType.HoldEnd &&
                                           Math.Abs(note.time - time) < 5f))
                {
                    chordNotes.Add(time);
                    var rightNote =
                        rightNotes.FirstOrDefault(note =>
                            note.type != NoteType.HoldEnd &&
                            Math.Abs(note.time - time) < 5f);
                    if (!chordNotes.Contains(rightNote.time))
                    {
                        chordNotes.Add(rightNote.time);
                    }
                }
            }
        }
    }

    private HashSet<float> chordNotes;

    private bool IsChordNote(Note note)
    {
        // The lookup is an exact float match, so only notes whose own time was stored count as
        // chords.
        return chordNotes.Contains(note.time);
    }

    /// <summary>
    /// Indicators are keyed by the note they sit on, so they can be despawned together with that
    /// note.
    /// </summary>
    private Dictionary<Note, GameObject> spawnedChordNoteIndicators = new Dictionary<Note, GameObject>();

    private void OnDestroy()
    {
        noteClicker.OnNoteDequeued -= CountClick;
    }

    private void CountClick() => notesToDiscard++;

    private void Update()
    {
        // Only one note is discarded per frame, so several clicks in one frame are worked off over
        // the following frames.
        if (notesToDiscard > 0)
        {
            TryDiscardFrontNote();
        }
        
        if (unspawnedNoteQueue.Count <= 0) return;
        // For example, a note due at 10 s with a 2 s lead time spawns on the first frame after 8
        // s; at most one note spawns per frame.
        if ((float) songTimeManager.GetCurrentAudioTime() > unspawnedNoteQueue.Peek().timeInSec - noteAppearTime)
        {
            var note = unspawnedNoteQueue.Dequeue();

            //If this note is the first note, calculate the current "baseline" angle for the first note
            //based on the playfield's current rotation.
            //This could be done at the start of the song, but more accuracy will be achieved when setting it
            //when this note appears.
            if (isFirstNote)
            {
                isFirstNote = false;
                // The baseline is where the cursor will be when the first note comes due: its
                // current angle plus speed times lead time in the current direction. The unclamped
                // version starts from cursorRotator.Angle, the same value HoldBody compares
                // against each frame, while localEulerAngles.z stays within 0 to 360.
                startingAngle = cursorRotation.localEulerAngles.z + rotationManager.RotationSpeed * noteAppearTime
                                                                  * rotationManager.dir;
                startingUnclampedAngle = cursorRotator.Angle +
                                         rotationManager.RotationSpeed * noteAppearTime * rotationManager.dir;

                lastDir = rotationManager.dir;
            }

            //Calculate this note's angle by taking the "baseline" first-note angle and offsetting it by the
            //angle from the first note.
            //This would be simpler if every note was spawned before the level started, as the note's angle
            //would always be the same regardless of if it is spawned sooner (as it is as of right now)
            float angle = note.angleFromFirst + startingAngle;
            // A reverse note flips the direction: lastDir -1 and a reverse note give 1, which is
            // stored back into lastDir after spawning.
            int dir = lastDir * (note.type is NoteType.Reverse ? -1 : 1);

            var spawnedNote = CreateNote(ref note, angle, dir);

            // Null only for a hold end under No-Hold, which then gets no object, no queue
            // entry and no indicator.
            if (spawnedNote != null)
            {
                spawnedNoteGameobjects.Enqueue(spawnedNote);

                if (note.type is not NoteType.HoldEnd)
                {
                    TrySpawnChordNoteIndicator(note, spawnedNote);
                }
            }

            lastDir = dir;
        }
    }

    private void TrySpawnChordNoteIndicator(Note note, GameObject parent)
    {
        if (!IsChordNote(note)) return;

        // The indicator goes under the note's first child and gets the prefab's local offset, so
        // it sits in the same place relative to each note.
        var indicator = LeanPool.Spawn(chordNoteIndicator, parent.transform.GetChild(0));
        indicator.localPosition = chordNoteIndicator.localPosition;
        spawnedChordNoteIndicators.Add(note, indicator.gameObject);
    }

    private GameObject CreateNote(ref Note note, float angle, float dir)
    {
        GameObject newNote;

        switch (note.type)
        {
            case NoteType.Normal:
            {
                newNote = LeanPool
                            .Spawn(notePrefab, noteSpawnParent.position, Quaternion.AngleAxis(angle, Vector3.forward),
                                   noteSpawnParent)
                            .gameObject;
                break;
            }

            case NoteType.Reverse:
            {
                newNote = LeanPool
                            .Spawn(reverseNotePrefab, noteSpawnParent.position,
                                   Quaternion.AngleAxis(angle, Vector3.forward), noteSpawnParent)
                            .gameObject;
                var arrow =
                    newNote.GetComponentInChildren<Shapes.RegularPolygon>().transform;
                // Mirrors the arrow horizontally by the new direction, so it points the way the
                // disc turns after this note.
                arrow.localScale = arrow.localScale.WithX(dir);

                break;
            }

            case NoteType.HoldStart:
            {
                // Under No-Hold, the dequeued note itself is changed to Normal and spawned as
                // one, and the HoldEnd case drops the matching end.
                if (GameModifiers.NoHold)
                {
                    note.type = NoteType.Normal;
                    return CreateNote(ref note, angle, dir);
                }
                
                newNote = LeanPool
                            .Spawn(holdStartPrefab, noteSpawnParent.position,
                                   Quaternion.AngleAxis(angle, Vector3.forward), noteSpawnParent)
                            .gameObject;

                // Created with Instantiate rather than the pool; HoldBody destroys itself once its
                // end time passes.
                var holdBody =
                    Instantiate(holdBodyPrefab, noteSpawnParent.position, Quaternion.identity, noteSpawnParent)
                        .GetComponent<HoldBody>();
                OnNoteSpawned?.Invoke(holdBody.gameObject, NoteType.Normal);
                // The next queued note is taken as the hold end. Peek leaves it queued, so it
                // still spawns later as its own object. An empty queue would throw here.
                var endNote = unspawnedNoteQueue.Peek();
                // The unclamped baseline puts these angles in the same frame as
                // cursorRotator.Angle.
                holdBody.Init(cursorRotator, songTimeManager, noteClicker, endNote, note, endNote.timeInSec,
                              note.angleFromFirst + startingUnclampedAngle,
                              endNote.angleFromFirst + startingUnclampedAngle);
                break;
            }

            case NoteType.HoldEnd:
            {
                if (GameModifiers.NoHold)
                {
                    return null;
                }
                
                newNote = LeanPool.Spawn(holdEndPrefab, noteSpawnParent.position,
                                         Quaternion.AngleAxis(angle, Vector3.forward), noteSpawnParent)
                                  .gameObject;

                // A hold end skips the approach circle but still joins spawnedNotes.
                spawnedNotes.Enqueue(note);
                OnNoteSpawned?.Invoke(newNote, note.type);
                return newNote;
            }

            default:
                throw new ArgumentOutOfRangeException();
        }

        //Setup the note by scaling the scale ring and enqueueing this note to be destroyed after a certain amount 
        //of time
        newNote.GetComponentInChildren<ApproachCircle>().Scale(songTimeManager, noteAppearTime);
        // spawnedNotes and spawnedNoteGameobjects must keep the same length and order, because
        // TryDiscardFrontNote dequeues one from each.
        spawnedNotes.Enqueue(note);
        OnNoteSpawned?.Invoke(newNote, note.type);

        return newNote;
    }

    private void TryDiscardFrontNote()
    {
        // With nothing spawned, the pending discard count is kept until a note appears.
        if (spawnedNoteGameobjects.Count <= 0) return;

        GameObject noteObject = spawnedNoteGameobjects.Dequeue();
        var note = spawnedNotes.Dequeue();

        TryDespawnChordNoteIndicator(note);

        if (note.type != NoteType.HoldEnd && PlayerPreferences.NoteParticles)
        {
            var particleTransform = noteObject.transform.GetChild(0);
            var particles = LeanPool.Spawn(noteClickParticles, particleTransform.position, particleTransform.rotation,
                                           particleTransform);
            OnClickParticlesSpawn?.Invoke(particleTransform);
            // The particles are unparented so they outlive the note despawned just below; they
            // return to the pool after 3 seconds.
            particles.transform.SetParent(null);
            LeanPool.Despawn(particles.gameObject, 3);
        }

        LeanPool.Despawn(noteObject);

        notesToDiscard--;
    }

    private void TryDespawnChordNoteIndicator(Note parent)
    {
        if (!spawnedChordNoteIndicators.ContainsKey(parent)) return;
        LeanPool.Despawn(spawnedChordNoteIndicators[parent]);
    }
}
