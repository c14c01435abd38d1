/*
 * Plays the song automatically when the Auto modifier is on. After one frame it disables touch and
 * button input and builds its own queues from each NoteClicker's pending notes. Each frame it
 * compares audio time with the front note on each side and presses or releases that side's disc
 * and clicker once the note's time arrives. Both sides go through the same local handler and
 * differ only by the right flag passed to StartInput and EndInput.
 */
using System.Collections;

using UnityEngine;
using UnityTemplateProjects;

public class AutoModInput : MonoBehaviour
{
    [SerializeField]
    private TimeManager timeManager;
    [SerializeField]
    private TouchInput touchInput;
    [SerializeField]
    private ButtonInput buttonInput;
    [SerializeField]
    private NoteClicker noteClickerRight;
    [SerializeField]
    private NoteClicker noteClickerLeft;

    private DiscController rightDisc;
    private DiscController leftDisc;

    /// <summary>
    /// These are new queues built from the clickers' notesToClick, so dequeuing here leaves the
    /// clickers' own queues as they were.
    /// </summary>
    private System.Collections.Generic.Queue<Note> leftQueue;
    private System.Collections.Generic.Queue<Note> rightQueue;

    private void Awake()
    {
               
    }
    
    
    private IEnumerator Start()
    {
        rightDisc = noteClickerRight.GetComponent<DiscController>();
        leftDisc = noteClickerLeft.GetComponent<DiscController>();
        
        // Yielding one frame defers the Auto check and the queue copy until after the first frame,
        // so both read state that other components set during their own Start.
        yield return null;
        if (!GameModifiers.Auto)
        {
            enabled = false;
            yield break;
        }
        
        touchInput.enabled = buttonInput.enabled = false;

        leftQueue = new System.Collections.Generic.Queue<Note>(noteClickerLeft.notesToClick);
        rightQueue = new System.Collections.Generic.Queue<Note>(noteClickerRight.notesToClick);
    }

    private void Update()
    {
        if (!GameModifiers.Auto)
            return;

        float time = (float)timeManager.GetCurrentAudioTime();

        // At most one note per side is handled each frame: a HoldEnd releases and any other type
        // presses. If notes at 1.00 s and 1.01 s are both due, the second fires on the next frame.
        void HandleNotes(System.Collections.Generic.Queue<Note> queue, bool right)
        {
            Note note = queue.Peek();
            if(time >= note.timeInSec)
            {
                if (note.type == NoteType.HoldEnd)
                {
                    EndInput(right);
                }
                else
                {
                    StartInput(right);
                }
                queue.Dequeue();
            }
        }

        // Nothing happens while audio time is negative, or before Start has built the queues,
        // since leftQueue stays null until then.
        if (time < 0 || leftQueue == null)
            return;

        if (leftQueue.Count > 0)
        {
            HandleNotes(leftQueue, false);
        }
        if (rightQueue.Count > 0)
        {
            HandleNotes(rightQueue, true);
        }
    }

    private void StartInput(bool right)
    {
        var clicker = right ? noteClickerRight : noteClickerLeft;
        var disc = right ? rightDisc : leftDisc;
        disc.StartInput();

        clicker.OnInput(true, false);
    }

    private void EndInput(bool right)
    {
        var clicker = right ? noteClickerRight : noteClickerLeft;
        var disc = right ? rightDisc : leftDisc;
        disc.EndInput();

        clicker.OnInput(false, true);
    }
}
