/*
 * Shows song progress as a ring. Each physics step, every disc's end angle sweeps one full turn
 * from 90 degrees as the audio nears the last note, whose time is scaled by 0.001 to compare with
 * audio time.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ProgressCircle : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private Shapes.Disc[] discsToUpdate;

    private float lastNoteTime;

    // Start is called before the first frame update
    void Start()
    {
        lastNoteTime = timeManager.song.leftDiscNotes.Concat(timeManager.song.rightDiscNotes).OrderBy(note => note.time)
                                  .Last().time;
        lastNoteTime *= 0.001f;
    }

    void FixedUpdate()
    {
        float t = ((float) timeManager.GetCurrentAudioTime() / lastNoteTime);

        // Mathf.Lerp clamps t to 0..1, so the ring stops after one turn; t 0.5 gives -90.
        float angle = Mathf.Lerp(0, -360, t) + 90;

        foreach (var disc in discsToUpdate)
        {
            disc.AngRadiansEnd = angle * Mathf.Deg2Rad;
        }
    }
}
