/*
 * Edits the single start and end time of a MergeCirclesEvent: Init seeds a default range, OnEnable
 * shows both times and hooks the two current-time buttons and the timeline's extra drawing, and
 * each button copies the playhead into one bound and its label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MergeCirclesEventEditor : CustomEventEditor<MergeCirclesEvent>
{
    [SerializeField] private SongEditor songEditor;
    [SerializeField] private CustomEventTimeSection timeSection;
    [SerializeField] private NoteTimeline timeline;
    [SerializeField] private TimelineLineDrawer lineDrawer;

    /// <summary>
    /// Wraps the one bound in a list because the line drawer takes lists.
    /// </summary>
    private List<float> startTimeList
    {
        get
        {
            return new List<float>() { target.startTime };
        }
    }
    private List<float> endTimeList
    {
        get
        {
            return new List<float>() { target.endTime };
        }
    }

    public override void Init(CustomSongEvent _target)
    {
        base.Init(_target);
        // Only when startTime lies within 1 of -99 is the range reset: it starts at the playhead
        // and spans 16 beats, e.g. playhead 10 and 0.5 s per beat give 10 to 18.
        if (Math.Abs(target.startTime - -99) < 1.0f)//magic number
        {
            target.startTime = songEditor.TimelineTime;
            target.endTime = songEditor.TimelineTime + (songEditor.TimePerBeat * 16);
        }
    }

    private void OnEnable()
    {
        timeline.DrawAdditionalShapes += DrawTimelineLines;

        timeSection.timeStart.text = target.startTime.ToTime();
        timeSection.timeEnd.text = target.endTime.ToTime();
        timeSection.currentTimeButtonStart.onClick.AddListener(CurrentTimeStart);
        timeSection.currentTimeButtonEnd.onClick.AddListener(CurrentTimeEnd);
    }

    private void OnDisable()
    {
        timeline.DrawAdditionalShapes -= DrawTimelineLines;
        timeSection.currentTimeButtonStart.onClick.RemoveListener(CurrentTimeStart);
        timeSection.currentTimeButtonEnd.onClick.RemoveListener(CurrentTimeEnd);
    }
    private void DrawTimelineLines()
    {
        lineDrawer.DrawTimelineLines(timeline, startTimeList);
        lineDrawer.DrawTimelineLines(timeline, endTimeList);
        // Zipping the two one-item lists yields a single (start, end) pair, so one section is
        // shaded between the two lines.
        lineDrawer.DrawTimelineSection(timeline,
            Enumerable.Zip(startTimeList, endTimeList, (start, end) => (start, end)).ToList()
        );
    }
    private void CurrentTimeStart()
    {
        target.startTime = songEditor.TimelineTime;
        timeSection.timeStart.text = target.startTime.ToTime();
    }

    private void CurrentTimeEnd()
    {
        target.endTime = songEditor.TimelineTime;
        timeSection.timeEnd.text = target.endTime.ToTime();
    }
}
