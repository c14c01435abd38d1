/*
 * Fires a song's timed events: background colour changes on the main camera and particle spawns.
 * At Start the events are sorted by time. Each one-shot colour event gets a generated follow-up
 * that returns to the earlier colour after its hold, and the list is then resorted and queued.
 * Update compares the audio clock with the head of the queue. When that event is due, it tweens
 * the camera colour with LeanTween, cancelling any colour tween still running.
 */
#nullable enable

using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using Shapes;
using Random = UnityEngine.Random;

public class BackgroundEffectsManager : MonoBehaviour
{
    [FormerlySerializedAs("songTimeManager")] [SerializeField] private TimeManager timeManager = null!;

    private Song song => timeManager.song;
    private Queue<SongEvent> events = null!;

    private Camera mainCam = null!;
    private int tweenId;
    private Color startColor;

    private void Start()
    {
        mainCam = Camera.main!;
        startColor = mainCam.backgroundColor;

        // Sorting first makes list indices follow time order, which InsertOneShots relies on when
        // inserting after each one-shot.
        List<SongEvent> songEvents = song.songEvents.OrderBy(ev => ev.time).ToList();
        InsertOneShots(ref songEvents);
        // Resorted because a generated end event can land after events that come later in time.
        songEvents = songEvents.OrderBy(ev => ev.time).ToList();
        events = songEvents.ToQueue();

        if (events.Count <= 0)
        {
            return;
        }

        SongEvent firstEvent = events.Peek();
        // if color transition time is 0 set colors manually (because Lean tween will init in next frame)
        if (firstEvent.colorChange && firstEvent.colorChangeEvent.transitionTime == 0f)
        {
            mainCam.backgroundColor = firstEvent.colorChangeEvent.color;
        }
    }

    private void InsertOneShots(ref List<SongEvent> songEvents)
    {
        List<SongEvent> songColorEvents =
            songEvents.Where(songEvent => songEvent.colorChange).ToList();

        // One-shots are visited from the highest index down, so inserting after one never shifts
        // the indices of those still to be visited.
        foreach ((SongEvent songEvent, int index) in songEvents.Select((o, i) => (songEvent: o, index: i))
                     .Where(p => p.songEvent.colorChangeEvent.oneShot)
                     .OrderByDescending(p => p.index))
        {
            var currentColorIndex = songColorEvents.IndexOf(songEvent);
            Color previousColor = GetPreviousColor(currentColorIndex, songColorEvents);
            SongEvent oneShotEnd = CreateOneShotEnd(songEvent, previousColor);

            // At the end of the list the end event is appended; otherwise it goes directly after
            // its one-shot.
            if (index + 1 == songEvents.Count)
            {
                songEvents.Add(oneShotEnd);
            }
            else
            {
                songEvents.Insert(index + 1, oneShotEnd);
            }
        }
    }

    private Color GetPreviousColor(int currentIndex, IReadOnlyList<SongEvent> songColorEvents)
    {
        // Walks back through earlier colour events and returns the first non-one-shot colour; for
        // [red, flash (one-shot), blue (one-shot)] at index 2 it returns red.
        if (currentIndex == 0)
        {
            return startColor;
        }

        for (var i = currentIndex - 1; i >= 0; i--)
        {
            if (!songColorEvents[i].colorChangeEvent.oneShot)
            {
                return songColorEvents[i].colorChangeEvent.color;
            }
        }

        return startColor;
    }

    private SongEvent CreateOneShotEnd(SongEvent songEvent, Color previousColor)
    {
        var eventEnd = new SongEvent();
        eventEnd.PasteFields(songEvent);
        eventEnd.colorChangeEvent.color = previousColor;
        eventEnd.colorChangeEvent.oneShot = false;
        // holdDuration is multiplied by 1000 to match time's units: a 0.5 hold moves the end event
        // 500 later.
        eventEnd.time += songEvent.colorChangeEvent.holdDuration * 1000;
        // The return fade uses transitionBackTime, and the hold and back times and the particles
        // (spawned by the one-shot itself) are cleared, so the copy is a plain colour change.
        eventEnd.colorChangeEvent.transitionTime = songEvent.colorChangeEvent.transitionBackTime;
        eventEnd.colorChangeEvent.holdDuration = 0;
        eventEnd.colorChangeEvent.transitionBackTime = 0;
        eventEnd.particles = false;
        return eventEnd;
    }

    private void Update()
    {
        if (events.Count <= 0)
        {
            return;
        }

        var currentAudioTime = (float)timeManager.GetCurrentAudioTime();
        SongEvent songEvent = events.Peek();
        var eventTime = songEvent.timeInSec;
        // Only one event is dequeued per frame, so events sharing a time fire on successive
        // frames.
        if (currentAudioTime >= eventTime)
        {
            if (songEvent.colorChange)
            {
                // Cancelling the previous tween stops two colour tweens from competing over the
                // camera.
                LeanTween.cancel(tweenId);
                LTDescr? changeTween = mainCam.LeanBackgroundColor(songEvent.colorChangeEvent.color,
                    songEvent.colorChangeEvent.transitionTime * (1 / timeManager.SongPitch));
                tweenId = changeTween.uniqueId;
            }

            if (songEvent.particles)
            {
                songEvent.particlesEvent.SpawnParticles();
            }

            events.Dequeue();
        }
    }
}
