/*
 * Editable note on the editor timeline, holding time in milliseconds, type, disc side, a link to a
 * connected hold note and an optional angle override; SongEditor.SaveSong turns these into Note
 * objects.
 */
using System;
using UnityEngine;

[Serializable]
public class TimelineNote
{
    public float time;
    public NoteType type;
    public NoteSide side;
    public bool deleted;
    public TimelineNote holdConnectedNote;
    public bool overrideAngle;
    public float newAngle;

    public float timeInSec => time * 0.001f;

    public TimelineNote(float time, NoteType type, NoteSide side)
    {
        this.time = Utils.Extensions.Floor(time);
        this.type = type;
        this.side = side;
        overrideAngle = false;
        newAngle = 0f;
    }

    public Vector3 GetPosition(Vector3 maxPos, float songLength, float offset)
    {
        // Vector3.Lerp clamps the fraction to 0–1; for example, a 30 s note with no offset in a
        // 120 s song sits a quarter of the way to maxPos.
        return Vector3.Lerp(Vector3.zero, maxPos, (timeInSec - offset) / songLength);
    }

    public NoteSide GetOppositeSide()
    {
        return side == NoteSide.Right ? NoteSide.Left : NoteSide.Right;
    }

    public TimelineNote Clone()
    {
        // Shallow copy: the clone shares holdConnectedNote with the original.
        return (TimelineNote)MemberwiseClone();
    }
}
