/*
 * Shows an indicator while playback is inside a special section of the timeline. Every frame it
 * spins a star and finds the song event in effect just ahead of the audio time. On frames where
 * that event's specialSection flag differs from the startedSection state, it scales the indicator
 * in or fades it out.
 */
using System.Linq;
using UnityEngine;

public class EditorSpecialSectionIndicator : MonoBehaviour
{
    [SerializeField]
    private TimeManager timeManager;
    [SerializeField]
    private NoteTimeline timeline;
    [SerializeField]
    private ScaleTween indicatorScaleTween;
    [SerializeField]
    private CanvasGroup indicatorGroup;
    [SerializeField]
    private AutoTween alphaTween;

    [Space] [SerializeField]
    private Transform star;
    [SerializeField]
    private float starRotationSpeed;

    /// <summary>
    /// Remembers whether the indicator is showing, so the start and end tweens run once per section
    /// change rather than every frame.
    /// </summary>
    private bool startedSection;

    private void Awake()
    {
        indicatorGroup.alpha = 0;
    }

    private void Update()
    {
        star.transform.Rotate(Vector3.forward, Time.deltaTime * starRotationSpeed);

        var current = GetCurrentSongEvent();
        // Before the first event, or with no events, the indicator state is left unchanged.
        if (current == null)
            return;

        if (!startedSection && current.specialSection)
        {
            StartSection();
        }

        if (startedSection && !current.specialSection)
        {
            EndSection();
        }
    }

    private SongEvent GetCurrentSongEvent()
    {
        if (timeline.songEvents.Count == 0)
            return null;

        // Looks 0.1 s ahead so the indicator changes slightly before the audio reaches the event.
        var time = timeManager.GetCurrentAudioTime() + 0.1f;

        if (timeline.songEvents.Count == 1)
        {
            var s = timeline.songEvents[0];
            if (time >= s.timeInSec)
                return s;

            return null;
        }

        // Events are ordered by their time field. With events at 10, 20 and 30 s, an audio time of
        // 14.95 looks at 15.05 and returns the first event; a lookup time of exactly 20 also
        // returns the first, because it is checked before the second.
        var events = timeline.songEvents.OrderBy(e => e.time).ToArray();
        for (var i = 0; i < events.Length; i++)
        {
            var e = events[i];
            if (i == 0)
            {
                if (time >= e.timeInSec && time <= events[i + 1].timeInSec)
                    return e;
            }
            else if (i == events.Length - 1)
            {
                if (time >= e.timeInSec && time >= events[i - 1].timeInSec)
                    return e;
            }
            else
            {
                if (time >= e.timeInSec && time >= events[i - 1].timeInSec && time <= events[i + 1].timeInSec)
                    return e;
            }
        }

        return null;
    }

    private void StartSection()
    {
        startedSection = true;
        indicatorScaleTween.Scale(false);
        indicatorGroup.alpha = 1;
    }

    private void EndSection()
    {
        startedSection = false;
        // Fades the group to zero over alphaTween.time through LeanTween, whereas starting a
        // section shows it at full alpha at once.
        alphaTween.Play(indicatorGroup.LeanAlpha(0, alphaTween.time));
    }
}
