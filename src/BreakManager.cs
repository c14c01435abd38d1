/*
 * Shows a break overlay while song playback is inside one of the song's breaks, then blinks it and
 * fades it out. Start queues the breaks by start time, and each Update compares the audio time
 * from the TimeManager with the earliest queued break. The static isInBreak flag records whether
 * the overlay is up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public class BreakManager : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [Space]
    [SerializeField] private GameObject breakUI;
    [SerializeField] private CanvasGroup breakGroup;
    [Space, SerializeField] private AutoTween alphaTween;
    private Song song => timeManager.song;

    private Queue<Break> breaks;

    /// <summary>
    /// Static, so other code can read it. Start resets it to false when a new gameplay scene
    /// begins.
    /// </summary>
    public static bool isInBreak;

    private void Start()
    {
        breaks = song.breaks.OrderBy(b => b.startTime).ToQueue();
        isInBreak = false;
    }
    // Update is called once per frame
    private void Update()
    {
        if (breaks.Count <= 0)
            return;

        var currentAudioTime = (float)timeManager.GetCurrentAudioTime();
        var current = breaks.Peek();
        // Only the head of the queue is checked, so breaks run strictly in start-time order.
        if (!isInBreak && currentAudioTime >= current.startTimeInSec)
        {
            StartBreak();
        }

        // If one frame jumps past both the start and the end of a break, both branches run in that
        // frame and the break is entered and left at once.
        if (isInBreak && currentAudioTime >= current.endTimeInSec)
        {
            EndBreak();
            breaks.Dequeue();
        }
    }

    private void StartBreak()
    {
        isInBreak = true;
        breakGroup.alpha = 1;
        breakUI.gameObject.SetActive(true);
    }

    private void EndBreak()
    {
        isInBreak = false;
        StartCoroutine(Blink());
    }

    /// <summary>
    /// Flashes the overlay five times, each flash 0.125 s off and 0.125 s on (1.25 s in total). It
    /// then fades the alpha to zero over alphaTween.time and deactivates the UI when the fade
    /// completes.
    /// </summary>
    private IEnumerator Blink()
    {
        for (var i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds(.125f);
            breakGroup.alpha = 0;
            yield return new WaitForSeconds(.125f);
            breakGroup.alpha = 1;
        }

        breakGroup.alpha = 1;
        alphaTween.Play(breakGroup.LeanAlpha(0, alphaTween.time)).setOnComplete(() => breakUI.gameObject.SetActive(false));
    }
}
