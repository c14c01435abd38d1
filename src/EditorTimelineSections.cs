/*
 * Draws an overview bar across the editor timeline with the Shapes immediate-mode API: rectangles
 * for special sections and for long gaps between notes, then vertical lines for timing points and
 * song events. Every time becomes a fraction of the song by subtracting timeline.songOffset and
 * dividing by timeline.songLength. That fraction is lerped across a rectangle spanning the
 * camera's width between the paddings.
 */
using System.Collections;
using System.Collections.Generic;
using Shapes;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using System.Linq;

public class EditorTimelineSections : ImmediateModeShapeDrawer
{
    [SerializeField]
    private NoteTimeline timeline;
    [SerializeField]
    private SongEditor songEditor;

    [SerializeField]
    private float height;
    [Space]
    [SerializeField]
    private float leftPadding = 20;
    [SerializeField]
    private float rightPadding = 20;

    [SerializeField]
    private float posY = -1;
    [SerializeField]
    private float lineHeight = 2.14f;

    [SerializeField]
    private Color specialSectionColor;
    [SerializeField]
    private Color breakColor;

    [SerializeField]
    private float rectangleCornerRadius;

    [Space]
    [SerializeField, ColorUsage(true, true)]
    private Color eventMarkerColor;

    [Space]
    [SerializeField, ColorUsage(true, true)]
    private Color timingPointColor;

    public override void DrawShapes(Camera cam)
    {
        using (Draw.Command(cam, UnityEngine.Rendering.Universal.RenderPassEvent.BeforeRenderingPostProcessing))
        {
            var timelineRect = TimelineRect();
            // Shapes are placed in this object's local space, with sizes in Shapes' noot units.
            Draw.Matrix = transform.localToWorldMatrix;
            Draw.SizeSpace = ThicknessSpace.Noots;


            if (timeline.songEvents.Count > 0)
            {
                var specialSections = GetTimelineEvents(timeline.songEvents.OrderBy(ev => ev.time).ToArray());
                DrawSections(timelineRect, specialSections, specialSectionColor);
            }

            if (timeline.notes.Count > 2)
            {
                var breaks = GetTimelineBreaks(timeline.notes);
                DrawSections(timelineRect, breaks, breakColor);
            }

            foreach (var tP in songEditor.song.timingPoints)
            {
                DrawLine(timelineRect, tP.timeInSec, timingPointColor);
            }

            foreach (var ev in timeline.songEvents)
            {
                DrawLine(timelineRect, ev.timeInSec, eventMarkerColor);
            }
        }
    }

    private void DrawLine(Rect timelineRect, float time, Color color)
    {
        // With songOffset 2 and songLength 100, a time of 52 gives 0.5 and lands in the middle.
        // Mathf.Lerp clamps, so times outside the song stick to the edges.
        var pos = TimelinePos(timelineRect, (time - timeline.songOffset) / timeline.songLength);
        var start = new Vector3(pos, posY);
        var end = new Vector3(pos, posY + lineHeight);
        Draw.Line(start, end, color);
    }

    private void DrawSections(Rect timelineRect, IEnumerable<(float, float)> times, Color color)
    {
        foreach (var e in times)
        {
            var start = e.Item1;
            var end = e.Item2;

            var startFraction = (start - timeline.songOffset) / timeline.songLength;
            var endFraction = (end - timeline.songOffset) / timeline.songLength;
            Draw.Color = color;
            Draw.Rectangle(Vector3.zero, TimelineRectSlice(timelineRect, startFraction, endFraction), rectangleCornerRadius);
        }
    }

    /// <summary>
    /// Each special-section event spans until the next event in the list, and the last one spans
    /// until timeline.songLength, so the list must already be ordered by time.
    /// </summary>
    private IEnumerable<(float, float)> GetTimelineEvents(IReadOnlyList<SongEvent> songEvents)
    {
        var list = new List<(float, float)>();

        for (var i = 0; i < songEvents.Count; i++)
        {
            var e = songEvents[i];

            if (e.specialSection)
            {
                var start = e.timeInSec;
                var end = i == songEvents.Count - 1 ? timeline.songLength : songEvents[i + 1].timeInSec;
                list.Add((start, end));
            }
        }

        return list;
    }

    private IEnumerable<(float, float)> GetTimelineBreaks(IReadOnlyList<TimelineNote> notes)
    {
        var list = new List<(float, float)>();
        // Hold ends are ordered as if they were 1 earlier, so a hold end that shares a time with
        // another note comes before it.
        var sorted = notes.OrderBy(note => note.time - (note.type == NoteType.HoldEnd ? 1 : 0)).ToArray();

        for (var i = 0; i < sorted.Length - 1; i++)
        {
            var note = sorted[i];
            // A gap after a hold start lies inside the hold, so it never counts as a break.
            if (note.type == NoteType.HoldStart)
                continue;

            var next = sorted[i + 1];
            // Gaps longer than 5 s are breaks, so notes at 10 s and 17 s give the section (10,
            // 17).
            if (Mathf.Abs(next.timeInSec - note.timeInSec) > 5)
            {
                list.Add((note.timeInSec, next.timeInSec));
            }
        }

        return list;
    }

    private Rect TimelineRectSlice(Rect timelineRect, float min, float max)
    {
        var start = Mathf.Lerp(timelineRect.xMin, timelineRect.xMax, min);
        var end = Mathf.Lerp(timelineRect.xMin, timelineRect.xMax, max);

        return Rect.MinMaxRect(start, timelineRect.yMin, end, timelineRect.yMax);
    }

    private float TimelinePos(Rect timelineRect, float a) => Mathf.Lerp(timelineRect.xMin, timelineRect.xMax, a);

    private Rect TimelineRect()
    {
        // The bar's x range follows the main camera, running from leftPadding pixels past the left
        // edge to rightPadding pixels before the right edge, converted to world x. The height runs
        // from 0 to height.
        var cam = Camera.main;
        var start = cam.ScreenToWorldPoint(new Vector3(leftPadding, 0, 0)).x;
        var end = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth - rightPadding, 0, 0)).x;

        var yMax = height;
        var yMin = 0;

        return Rect.MinMaxRect(start, yMin, end, yMax);
    }
}
