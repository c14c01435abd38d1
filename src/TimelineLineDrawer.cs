/*
 * Draws timeline markers with the Shapes library: a short vertical line at each given time, and a
 * horizontal line across each start/end span. Thickness, length, height offset and HDR color come
 * from the owning component's serialized field.
 */
using Shapes;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimelineLineDrawer
{
    public float lineThickness;
    public float lineLength;
    public float lineHeight;
    [ColorUsage(true, true)]
    public Color timelineLineColor;

    public void DrawTimelineLines(NoteTimeline timeline, List<float> timeList)
    {
        // The scope restores Shapes' draw settings afterwards, so the thickness and caps set here
        // don't carry over to other drawing.
        using (Draw.Scope)
        {
            Draw.Thickness = lineThickness;
            Draw.LineEndCaps = LineEndCap.Round;

            foreach (float time in timeList)
            {
                // Times are shifted by the song offset before mapping and raised by lineHeight;
                // points the timeline reports as out of bounds are skipped.
                var pointA = timeline.TimeToPos(time - timeline.songOffset) + Vector3.up * lineHeight;

                if (timeline.IsOutOfBounds(pointA))
                {
                    continue;
                }

                // The line is centered on that point, e.g. lineLength 2 runs from 1 above to 1
                // below.
                var pointB = pointA + Vector3.up * lineLength * 0.5f;
                var pointC = pointA - Vector3.up * lineLength * 0.5f;
                Draw.Line(pointB, pointC, timelineLineColor);
            }
        }
    }

    public void DrawTimelineSection(NoteTimeline timeline, List<(float, float)> timeList)
    {
        using (Draw.Scope)
        {
            Draw.Thickness = lineThickness;
            Draw.LineEndCaps = LineEndCap.Round;

            foreach ((float,float) time in timeList)
            {
                var pointA = timeline.TimeToPos(time.Item1 - timeline.songOffset) + Vector3.up * lineHeight;
                var pointB = timeline.TimeToPos(time.Item2 - timeline.songOffset) + Vector3.up * lineHeight;

                Draw.Line(pointA, pointB, timelineLineColor);
            }
        }
    }
}
