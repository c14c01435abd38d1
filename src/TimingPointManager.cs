/*
 * Tracks which tempo marker is active at the playback position and edits the song's marker list.
 * Each LateUpdate finds the last marker at or before the audio time and stores it in
 * currentTimingPoint. It raises OnTimingPointChanged only when that reference changes.
 * Previous/next lookup, add, remove and the edits all work on songEditor.song.timingPoints and
 * currentTimingPoint. They depend on that list being in ascending time order, which adding,
 * removing and changing a marker's time restore by re-sorting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages timing points and allows for editing timing points in real-time.
/// </summary>
public class TimingPointManager : MonoBehaviour
{
    [SerializeField] private SongEditor songEditor;
    [SerializeField] private TimeManager timeManager;

    /// <summary>
    /// Null while playback is before the first marker or the list is empty. LateUpdate sets it, and
    /// TimingPointSettings reads it.
    /// </summary>
    public TimingPoint currentTimingPoint;

    /// <summary>
    /// Before the first marker, the song-wide BPM from songEditor applies.
    /// </summary>
    public float CurrentBpm => currentTimingPoint?.bpm ?? songEditor.bpm;

    /// <summary>
    /// With a marker, this is the audio time since the marker (markers are audio times, as
    /// GetCurrentTimingPoint compares them). With no marker, it is ManagerTime itself.
    /// </summary>
    public float TimingPointTime => currentTimingPoint != null
        ? (float)timeManager.GetCurrentAudioTime() - currentTimingPoint.timeInSec
        : songEditor.ManagerTime;

    /// <summary>
    /// Fires when a different marker becomes current, including a change to or from null.
    /// </summary>
    public event Action<TimingPoint> OnTimingPointChanged;
    /// <summary>
    /// Fires when the current marker's BPM is edited in place, which OnTimingPointChanged would not
    /// report.
    /// </summary>
    public event Action<TimingPoint> OnTimingPointUpdated;

    private void Awake()
    {
        currentTimingPoint = null;
    }

    /// <summary>
    /// Updates the current timing point based on the current audio time.
    /// </summary>
    private void LateUpdate()
    {
        var current = GetCurrentTimingPoint((float)timeManager.GetCurrentAudioTime());
        // The comparison is by reference, so editing fields of the current marker does not count
        // as a change here.
        if (current != currentTimingPoint)
        {
            currentTimingPoint = current;
            OnTimingPointChanged?.Invoke(currentTimingPoint);
        }
    }

    /// <summary>
    /// Gets the current timing point at the given time.
    /// </summary>
    /// <param name="time">The time to check.</param>
    /// <returns>The current timing point.</returns>
    private TimingPoint GetCurrentTimingPoint(float time)
    {
        TimingPoint timingPoint = null;
        // Walks the list in order, keeps the last marker not later than time, and stops at the
        // first later one. This is only correct if the list is sorted ascending.
        foreach (var point in songEditor.song.timingPoints)
        {
            // The 1 ms tolerance counts a marker as reached slightly early. With markers at 1.0 s
            // and 2.0 s, a time of 1.9995 gives 2.0005, which is not below 2.0, so the 2.0 s
            // marker is returned. A time of 0.5 breaks at once and yields null.
            if (time + 0.001f < point.timeInSec)
                break;
            timingPoint = point;
        }

        return timingPoint;
    }

    /// <summary>
    /// Gets the previous timing point.
    /// </summary>
    /// <returns>The previous timing point.</returns>
    public TimingPoint PreviousTimingPoint()
    {
        if (currentTimingPoint is null)
            return null;

        var index = songEditor.song.timingPoints.IndexOf(currentTimingPoint);
        // The first marker has no predecessor.
        if (index == 0)
            return null;
        return songEditor.song.timingPoints[index - 1];

    }

    /// <summary>
    /// Gets the next timing point.
    /// </summary>
    /// <returns>The next timing point.</returns>
    public TimingPoint NextTimingPoint()
    {
        if (songEditor.song.timingPoints.Count <= 0)
            return null;

        // No current marker with a non-empty list means the playhead is before the first marker,
        // so the first marker is the next one.
        if (currentTimingPoint == null)
        {
            return songEditor.song.timingPoints[0];
        }

        var index = songEditor.song.timingPoints.IndexOf(currentTimingPoint);
        // if no next timing point exists, return null
        if (index >= songEditor.song.timingPoints.Count - 1)
            return null;
        return songEditor.song.timingPoints[index + 1];
    }

    /// <summary>
    /// Adds a timing point at the given time.
    /// </summary>
    /// <param name="time">The time of the timing point.</param>
    /// <param name="bpm">The BPM of the timing point.</param>
    public void AddTimingPoint(float time, float bpm)
    {
        songEditor.song.timingPoints.Add(new TimingPoint(time, bpm));
        // Sort assigns a new ordered list, which keeps the order that GetCurrentTimingPoint walks.
        Sort();
    }

    /// <summary>
    /// Removes the current timing point.
    /// </summary>
    public void RemoveCurrentTimingPoint()
    {
        if (currentTimingPoint is null) return;
        // currentTimingPoint still refers to the removed marker until the next LateUpdate replaces
        // or clears it.
        songEditor.song.timingPoints.Remove(currentTimingPoint);
        Sort();
    }

    /// <summary>
    /// Sorts the timing points by time.
    /// </summary>
    private void Sort()
    {
        // Orders by time and assigns a new list instance. OrderBy is stable, so markers with equal
        // times keep their relative order.
        songEditor.song.timingPoints = songEditor.song.timingPoints.OrderBy(point => point.time).ToList();
    }

    /// <summary>
    /// Moves the playback head to the given timing point.
    /// </summary>
    /// <param name="timingPoint">The timing point to move to.</param>
    public void GoToTimingPoint(TimingPoint timingPoint)
    {
        songEditor.SnapToTime(timingPoint.timeInSec);
    }

    /// <summary>
    /// Changes the BPM of the current timing point.
    /// </summary>
    /// <param name="newBpm">The new BPM.</param>
    public void ChangeBpm(float newBpm)
    {
        if (currentTimingPoint is null) return;
        // The marker is edited in place, so LateUpdate sees the same reference and only
        // OnTimingPointUpdated reports this edit.
        currentTimingPoint.bpm = newBpm;
        OnTimingPointUpdated?.Invoke(currentTimingPoint);
    }

    /// <summary>
    /// Changes the time of the current timing point.
    /// </summary>
    /// <param name="newTime">The new time.</param>
    public void ChangeTime(float newTime)
    {
        if (currentTimingPoint is null) return;
        // Sets time and re-sorts the list, without raising an event.
        currentTimingPoint.time = newTime;
        Sort();
    }
}
