/*
 * Eases the camera background toward the colour of the colour-change song event active at the
 * editor's playback time. Each frame, Update computes that time and asks GetCurrentSongEvent for
 * the active event among the timeline's colour events, sorted by time. A one-shot event shows its
 * colour only during its hold window; after that, GetPreviousColor falls back to the latest
 * earlier persistent colour, or to the camera's starting colour. Start must run before Update,
 * because it caches the camera and that starting colour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EditorBackgroundColor : MonoBehaviour
{
    [SerializeField]
    private SongEditor songEditor;
    
    [SerializeField]
    private NoteTimeline timeline;
    
    [SerializeField]
    private float lerpSpeed = 10f;
    
    
    Camera cam;
    
    Color currentColor;
    Color startColor;
    void Start()
    {
        cam = GetComponent<Camera>();
        currentColor = cam.backgroundColor;
        startColor = currentColor;
    }
    void Update()
    {
        // Playback time in seconds: manager time plus the offset converted from milliseconds (250
        // ms adds 0.25 s); the extra 0.01 s lets an event up to 0.01 s ahead count as reached.
        float time = songEditor.ManagerTime + songEditor.songOffsetMs * 0.001f + 0.01f;

        SongEvent currentEvent = GetCurrentSongEvent(time, out List<SongEvent> songColorEvents);
        if (currentEvent != null)
        {
            if (currentEvent.colorChangeEvent.oneShot)
            {
                // The event is only returned once reached, so this window is roughly [start, start
                // + holdDuration).
                if (Mathf.Abs(currentEvent.timeInSec - time) < currentEvent.colorChangeEvent.holdDuration) // Is in one shot event
                {
                    currentColor = currentEvent.colorChangeEvent.color;
                }
                else
                {
                    // Once the hold has passed, revert to the nearest earlier non-one-shot colour.
                    int currentIndex = songColorEvents.IndexOf(currentEvent);
                    currentColor = GetPreviousColor(currentIndex, songColorEvents);
                }
            }
            else
            {
                currentColor = currentEvent.colorChangeEvent.color;
            }
        }
        else
        {
            // Before the first colour event is reached, the camera's original colour applies.
            currentColor = startColor;
        }
        
        // The lerp factor is deltaTime * lerpSpeed, about 0.17 of the remaining gap per frame at
        // 60 fps with speed 10, so the colour eases in rather than snapping.
        cam.backgroundColor = Color.Lerp(cam.backgroundColor, currentColor, Time.deltaTime * lerpSpeed);
    }

    /// <summary>
    /// Walks backward from the event before currentIndex and returns the first persistent colour;
    /// with index 0, or no earlier persistent event, it returns startColor.
    /// </summary>
    Color GetPreviousColor(int currentIndex, IReadOnlyList<SongEvent> songColorEvents)
    {
        if (currentIndex == 0)
            return startColor;
        
        for (int i = currentIndex - 1; i >= 0; i--)
        {
            if (!songColorEvents[i].colorChangeEvent.oneShot)
                return songColorEvents[i].colorChangeEvent.color;
        }
        return startColor;
    }

    SongEvent GetCurrentSongEvent(float currentTime, out List<SongEvent> songColorEvents)
    {
        // The sorted colour list is rebuilt on every call, so timeline edits show up immediately.
        songColorEvents = timeline.songEvents.Where(e => e.colorChange).OrderBy(e => e.time).ToList();

        if (timeline.songEvents.Count == 1)
        {
            SongEvent singleColorEvent = timeline.songEvents[0];
            if (currentTime >= singleColorEvent.timeInSec && singleColorEvent.colorChange)
            {
                return singleColorEvent;
            }

            return null;
        }
        
        if (songColorEvents.Count == 1)
            return currentTime >= songColorEvents[0].timeInSec ? songColorEvents[0] : null;

        // Returns the first event whose start is reached and whose next event has not started.
        // With events at 1 s, 3 s and 5 s: time 4 gives the 3 s event, time 6 gives the last, and
        // time 0.5 gives null. At exactly 3 s the earlier event wins.
        for (int i = 0; i < songColorEvents.Count; i++)
        {
            SongEvent songEvent = songColorEvents[i];
            if (i == 0)
            {
                if (currentTime >= songEvent.timeInSec && currentTime <= songColorEvents[i + 1].timeInSec)
                    return songEvent;
            } 
            else if (i == songColorEvents.Count - 1)
            {
                if (currentTime >= songEvent.timeInSec && currentTime >= songColorEvents[i - 1].timeInSec)
                    return songEvent;
            }
            else
            {
                if (currentTime >= songEvent.timeInSec && currentTime >= songColorEvents[i - 1].timeInSec && currentTime <= songColorEvents[i + 1].timeInSec)
                    return songEvent;
            }
        }
        return null;
    }
}
