/*
 * Tracks one disc's rotation direction and speed from the chart. Awake queues this disc's reverse
 * notes and the song's speed changes, both by time. Update flips dir once the audio passes a
 * reverse note and applies a speed change once its time is reached, raising an event each time.
 * NoteSpawner reads dir and RotationSpeed to place notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;

public class RotationManager : MonoBehaviour
{
    /// <summary>
    /// Always -1 or 1; each reverse note multiplies it by -1.
    /// </summary>
    public int dir = -1;

    [SerializeField] private TimeManager timeManager;
    [SerializeField] private DiscController discController;

    private Queue<Note> noteQueue;
    /// <summary>
    /// Starts empty, so Update works when the song has no speed changes.
    /// </summary>
    private Queue<RotationSpeedChange> rotationSpeedChanges = new Queue<RotationSpeedChange>();

    private Song song => timeManager.song;
    private DifficultySettings difficultySettings => song.difficultySettings;

    public float RotationSpeed { get; private set; }

    public event Action<float> OnDirChanged;
    public event Action<float> OnRotationSpeedChanged;
    
    private void Awake()
    {
        var list = (discController.rightDisc ? song.rightDiscNotes : song.leftDiscNotes)
                     .OrderBy(note => note.timeInSec).ToArray()
                     .Where(note => note.type == NoteType.Reverse).ToList();
        noteQueue = new Queue<Note>(list);
        
        if (!song.rotationSpeedChanges.IsNullOrEmpty())
        {
            var changes = song.rotationSpeedChanges.OrderBy(change => change.timeInSec).ToArray();
            rotationSpeedChanges = new Queue<RotationSpeedChange>(changes);
        }

        RotationSpeed = difficultySettings.rotationSpeed;
    }

    private void Update()
    {
        float currentTime = (float) timeManager.GetCurrentAudioTime();
        if (noteQueue.Count > 0)
        {
            // At most one reversal and one speed change are applied per frame. The events pass the
            // scheduled time, not the frame's time.
            if (currentTime > noteQueue.Peek().timeInSec)
            {
                var note = noteQueue.Dequeue();
                ReverseDir(note.timeInSec);
            }
        }

        if (rotationSpeedChanges.Count > 0 && currentTime >= rotationSpeedChanges.Peek().timeInSec)
        {
            var change = rotationSpeedChanges.Dequeue();
            ChangeRotationSpeed(change.timeInSec, change.rotationSpeed);
        }
    }

    private void ReverseDir(float rotationTime)
    {
        dir *= -1;
        OnDirChanged?.Invoke(rotationTime);
    }

    private void ChangeRotationSpeed(float time, float speed)
    {
        RotationSpeed = speed;
        OnRotationSpeedChanged?.Invoke(time);
    }
}
