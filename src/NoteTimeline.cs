/*
 * Draws and edits a horizontal note timeline for a song editor with Shapes immediate-mode drawing.
 * Note times are kept in milliseconds and song and playhead times in seconds. Local x runs from 0
 * to totalWidth (totalBarCount × barWidth) and maps linearly onto song time, shifted by
 * songOffset, through TimeToPos and PosToTime. Each frame, Update recomputes that width and then
 * applies box-select dragging and moves of the selected note, event or box selection; DrawShapes
 * renders the grid, timing points, notes, hold lines and events, and plays hitsounds as the
 * playhead passes notes. Input callbacks drive selection, using timed coroutines to tell a click
 * from a drag, and edits push deep-cloned snapshots onto an undo deque.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Shapes;
using Unity.VisualScripting;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Nito.Collections;
using Utils;

/// <summary>
/// ExecuteAlways runs OnEnable and drawing in edit mode too, so the serialized manager references
/// that OnEnable dereferences have to be assigned in the scene as well.
/// </summary>
[ExecuteAlways]
public class NoteTimeline : ImmediateModeShapeDrawer
{
    [SerializeField] private SongEditorUI ui;
    [SerializeField] private SongEditor songEditor;
    [SerializeField] private SongEditorModeManager modeManager;
    [SerializeField] private TimingPointManager timingPointManager;
    /// <summary>
    /// x and y are the bounds AddZoom clamps barWidth to. DrawShapes also uses y to widen its
    /// off-screen margin, and AddZoom overwrites y with 51 on every call.
    /// </summary>
    public Vector2 minMaxZoom;
    [Space]
    public float barWidth = 10f;
    /// <summary>
    /// Recomputed by UpdateTimeline as totalBarCount rounded up; DrawShapes draws 16 bars beyond
    /// it.
    /// </summary>
    public int barCount = 4;
    /// <summary>
    /// Subdivisions per beat. It sets both the grid density (DivisionsPerBar) and the snap step
    /// (TimePerBeat).
    /// </summary>
    [Range(1, 16)] public int beatSnapDivisor = 1;

    /// <summary>
    /// Number of bars drawn leftwards from the current timing point while drawToLeft is on.
    /// </summary>
    [SerializeField] private int drawToLeftBarCount = 16;
    /// <summary>
    /// Example: a divisor of 4 with 4 beats per bar gives 16 grid lines per bar.
    /// </summary>
    public int DivisionsPerBar => beatSnapDivisor * beatsPerBar;
    private const int beatsPerBar = 4;
    [SerializeField, Header("Lines")] private float barLineLength;
    [SerializeField] private float beatLineLength;
    [SerializeField] private float middleLineLength;
    [SerializeField, ColorUsage(true, true), Space] private Color middleLineColor;
    [SerializeField, ColorUsage(true, true)] private Color barLineColor;
    [SerializeField, ColorUsage(true, true)] private Color bottomLineColor;
    [SerializeField, ColorUsage(true, true)] private Color beatLineColor;
    /// <summary>
    /// UpdateTimingPoint turns this on whenever a timing point is active, so the grid and bottom
    /// line also extend before it.
    /// </summary>
    [SerializeField, Space] private bool drawToLeft;

    [Space] public bool drawMapObjects = true;

    [SerializeField] private AudioClip noteHitsound;
    
    [Header("Notes")]
    [SerializeField] private float noteRadius = 0.25F;
    /// <summary>
    /// A note grows to notePlayRadius when the playhead reaches it and shrinks back to noteRadius
    /// over notePlayTime seconds.
    /// </summary>
    [SerializeField] private float notePlayRadius = 0.35F;
    [SerializeField] private float notePlayTime = 0.1F;
    [SerializeField, ColorUsage(true, true), FormerlySerializedAs("noteColor")] private Color rightNoteColor;
    [SerializeField, ColorUsage(true, true)] private Color leftNoteColor;
    /// <summary>
    /// Vertical local offset above the bottom line for each side's notes; hit tests and box
    /// selection add the same offsets, so drawing and picking stay aligned.
    /// </summary>
    [SerializeField, FormerlySerializedAs("noteHeight")] private float rightNoteHeight = 0.5f;
    [SerializeField] private float leftNoteHeight = 1.5f;
    [SerializeField] private float holdLineThickness = 1f;
    [SerializeField] private float timingPointThickness = 0.5f;

    [Header("Events")] 
    [SerializeField] private float eventRadius;
    [SerializeField, ColorUsage(true, true)] private Color eventColor;

    [Header("TimingPoints")]
    [SerializeField] private float timingPointHeight;
    [SerializeField, ColorUsage(true, true)] private Color timingPointColor;
    
    [Header("Selecting")]
    [SerializeField] private float selectRadius = 0.3f;
    /// <summary>
    /// Seconds a press on a note or event must last before dragging is enabled. A shorter press is
    /// treated as a click that opens the item's settings.
    /// </summary>
    [SerializeField] private float holdSelectTime = 0.25f;
    /// <summary>
    /// Minimum press length on empty space before the release performs a box selection; a quicker
    /// click only clears the selection.
    /// </summary>
    [SerializeField] private float holdBoxSelectMinTime = 0.1f;
    [SerializeField] private Rectangle selectionRectangle;
    [Space]
    public List<TimelineNote> notes = new List<TimelineNote>();
    /// <summary>
    /// Song length in seconds; it divides the time in TimeToPos and TimeLengthToWidth.
    /// </summary>
    public float songLength;
    /// <summary>
    /// Bars spanning the whole song at the current BPM, with a fractional part; it times barWidth
    /// to give totalWidth.
    /// </summary>
    public float totalBarCount = 16;
    /// <summary>
    /// Seconds of song after the offset; DrawShapes marks its end with a black vertical line.
    /// </summary>
    public float playableSongLength => songLength - songOffset;
    /// <summary>
    /// Notes selected as a group. A note dragged inside the group acts as the anchor, and the
    /// others follow at fixed offsets.
    /// </summary>
    public List<TimelineNote> boxSelectedNotes = new List<TimelineNote>();
    private bool canBoxSelect = true;
    public List<SongEvent> songEvents = new List<SongEvent>();
    /// <summary>
    /// Song time in seconds that maps to local x = 0. Note times in ms include it, so positions are
    /// derived after subtracting it.
    /// </summary>
    public float songOffset = 0f;
    public float songOffsetMs => songOffset * 1000f;
    /// <summary>
    /// Length of one snap step in seconds. Example: 120 BPM with divisor 4 gives 60 / 120 / 4 =
    /// 0.125 s.
    /// </summary>
    public float TimePerBeat => 60f / CurrentBpm / beatSnapDivisor;
    private float SongTime => songEditor.TimelineTime;

    private float totalWidth;
    private Vector3 startTimePos;
    private Vector3 endTimePos;
    private Camera mainCam;
    private TimelineNote selectedNote;
    /// <summary>
    /// Nearest same-side notes before and after the selected note. SelectNote fills them; they
    /// bound hold-note drags and feed ChangeToHoldNote.
    /// </summary>
    private (TimelineNote prev, TimelineNote next) selectedNoteNeighbours;

    private bool _canMoveSelected = false;
    private Coroutine canMoveCoroutine;

    /// <summary>
    /// Times of the dragged item when dragging became possible and when it ended. The release
    /// handler compares them to decide whether the drag gets an undo step.
    /// </summary>
    private float? selectedStartMovingTime;
    private float? selectedEndMovingTime;

    /// <summary>
    /// Setting true records the item's start time and takes a snapshot before anything moves.
    /// Setting false records where it ended. This is why the release handler resets the flag before
    /// comparing the two times.
    /// </summary>
    private bool canMoveSelected
    {
        get => _canMoveSelected;
        set
        {
            if (value)
            {
                if (selectedNote != null)
                    selectedStartMovingTime = selectedNote.time;
                else if (selectedSongEvent != null)
                    selectedStartMovingTime = selectedSongEvent.time;
                else
                    selectedStartMovingTime = null;
                
                // Deep clones, so the snapshot does not change as the live notes and events are
                // dragged.
                var notes = this.notes.Select(note => note.Clone()).ToList();
                var events = songEvents.Select(songEvent => songEvent.Clone()).ToList();
                preparedUndoState = new TimelineState(notes, events);
            }
            else
            {
                if (selectedNote != null)
                    selectedEndMovingTime = selectedNote.time;
                else if (selectedSongEvent != null)
                    selectedEndMovingTime = selectedSongEvent.time;
                else
                    selectedEndMovingTime = null;
            }

            _canMoveSelected = value;
        }
    }

    /// <summary>
    /// Snapshot taken when dragging became possible. On release it is pushed as one undo step, but
    /// only if the item moved more than 5 ms.
    /// </summary>
    private TimelineState preparedUndoState;
    
    /// <summary>
    /// Screen position where a box selection started. Non-null means a box drag is in progress,
    /// which BoxSelectDrag and the release branch of SelectNotes both check.
    /// </summary>
    private Vector2? initialSelectionScreenPosition;
    /// <summary>
    /// Millisecond offset of each box-selected note from the anchor note, indexed in step with
    /// boxSelectedNotes.
    /// </summary>
    private float[] boxSelectedNoteOffsets;
    private Coroutine boxSelectWaitCoroutine;

    /// <summary>
    /// Holds a reference to the live event, not a copy, so edits made to that event before pasting
    /// are pasted too.
    /// </summary>
    private SongEvent copiedEvent;
    // Item1 - note, Item2 - time offset relative to 0th note
    private (TimelineNote, float)[] copiedNotes;
    /// <summary>
    /// Notes still ahead of the playhead that have not sounded yet. A note is removed when its
    /// hitsound plays, so each note sounds once per pass.
    /// </summary>
    private HashSet<TimelineNote> notesSoundUnplayed;
    private SongEvent selectedSongEvent;

    private const int MAX_UNDOS = 10;
    /// <summary>
    /// The front holds the newest snapshot. Both creation paths trim entries past 1000 from the
    /// back.
    /// </summary>
    private Deque<TimelineState> undoQueue;
    private Deque<TimelineState> redoQueue;
    public int undoAmount => undoQueue.Count;
    public int redoAmount => redoQueue.Count;

    /// <summary>
    /// Invoked at the end of DrawShapes inside the same draw command, while the timeline's local
    /// matrix is still set.
    /// </summary>
    public event System.Action DrawAdditionalShapes;
    public override void OnEnable()
    {
        // The playhead and the scrolling transform's zero point are both captured from the
        // position at enable time.
        startTimePos = transform.position;
        mainCam = Camera.main;
        ResetNoteHitsounds();
        // After an unpause the playhead may have jumped, so the set of pending hitsounds is
        // rebuilt from the current time.
        songEditor.OnUnPause += ResetNoteHitsounds;
        
        base.OnEnable();
        // Undo history starts empty on each enable.
        undoQueue = new Deque<TimelineState>();
        redoQueue = new Deque<TimelineState>();
        modeManager.OnEditorModeChanged += DeselectOnModeChange;
        timingPointManager.OnTimingPointChanged += UpdateTimingPoint;
        timingPointManager.OnTimingPointUpdated += UpdateTimeline;

        // Restores zoom and divisor from a previous disable, which the static field keeps across
        // instances.
        if (savedTimelineProperties != null)
        {
            barWidth = savedTimelineProperties.Value.Item1;
            beatSnapDivisor = savedTimelineProperties.Value.Item2;
        }
    }
    
    public override void OnDisable()
    {
        modeManager.OnEditorModeChanged -= DeselectOnModeChange;
        timingPointManager.OnTimingPointChanged -= UpdateTimingPoint;
        timingPointManager.OnTimingPointUpdated -= UpdateTimeline;
        songEditor.OnUnPause -= ResetNoteHitsounds;
        
        base.OnDisable();
        
        // Saved here and read back in OnEnable, so zoom and snap survive disable/enable.
        savedTimelineProperties = (barWidth, beatSnapDivisor);
    }

    /// <summary>
    /// A mode switch drops every selection and hides both settings panels.
    /// </summary>
    private void DeselectOnModeChange(SongEditorModeManager.EditorMode mode) => DeselectEverything();
    
    /// <summary>
    /// t is the fraction of the song; the transform slides left by t × totalWidth, putting that
    /// time under the fixed playhead at startTimePos.
    /// </summary>
    public void UpdatePosition(float t)
    {
        transform.position = Vector3.Lerp(startTimePos, endTimePos, t);
    }

    /// <summary>
    /// Only notes at or after the playhead stay pending, so notes already passed never sound after
    /// a seek.
    /// </summary>
    private void ResetNoteHitsounds() => 
        notesSoundUnplayed = notes.Where(note => note.timeInSec >= SongTime).ToHashSet();

    private TimingPoint currentTimingPoint;
    private float timingPointOffset = 0f;
    
    private float CurrentBpm => timingPointManager.CurrentBpm;
    
    /// <summary>
    /// The grid is shifted so that a bar starts at the timing point. The offset comes from the
    /// manager's current timing point minus songOffset. A null point resets it to 0 and turns off
    /// leftward drawing.
    /// </summary>
    private void UpdateTimingPoint(TimingPoint newTimingPoint)
    {
        currentTimingPoint = newTimingPoint;
        timingPointOffset = newTimingPoint == null ? 0f : timingPointManager.currentTimingPoint.timeInSec - songOffset;
        drawToLeft = newTimingPoint != null;
        UpdateTimeline();
    }
    
    /// <summary>
    /// Handler for OnTimingPointUpdated; the argument is not used, and the BPM comes from the
    /// manager.
    /// </summary>
    private void UpdateTimeline(TimingPoint timingPoint)
    {
        UpdateTimeline();
    }
    
    /// <summary>
    /// Example: a 180 s song at 120 BPM gives 3 × 30 = 90 bars, so barCount is 90. At 130 BPM it
    /// gives 97.5 bars, and barCount rounds up to 98.
    /// </summary>
    public void UpdateTimeline(float? bpm = null)
    {
        totalBarCount = (songLength / 60f) * ((bpm ?? CurrentBpm) / beatsPerBar);
        barCount = (totalBarCount).Ceil();
    }

    /// <summary>
    /// Rejects points more than half a screen beyond either horizontal edge, then anything outside
    /// Screen.safeArea.
    /// </summary>
    public bool IsOutOfBounds(Vector3 pos)
    {
        var worldPos = transform.TransformPoint(pos);
        
        var screenPos = mainCam.WorldToScreenPoint(worldPos);
        
        if (screenPos.x > Screen.width * 1.5f) return true;
        if (screenPos.x < -Screen.width / 2f) return true;
        return !Screen.safeArea.Contains(screenPos);
    }

    public override void DrawShapes(Camera cam)
    {
        // Places a note at its time position and lifts it to its side's lane height, in local
        // space.
        Vector3 GetNotePos(TimelineNote note)
        {
            var pos = note.GetPosition(Vector3.right * totalWidth, songLength, songOffset);
            var height = note.side == NoteSide.Right ? rightNoteHeight : leftNoteHeight;
            pos += Vector3.up * height;
            return pos;
        }
        
        // Shadows the member IsOutOfBounds. Its margin grows with barWidth / minMaxZoom.y.
        // Example: barWidth 10 with y 51 gives about 0.196, so lines beyond about 1.7 screen
        // widths to the right are skipped.
        bool IsOutOfBounds(Vector3 screenPos)
        {
            if (screenPos.x > Screen.width * (1.5f + barWidth / minMaxZoom.y)) return true;
            if (screenPos.x < -Screen.width * (0.5f + barWidth / minMaxZoom.y)) return true;
            return false;
        }
        
        using (Draw.Command(cam, UnityEngine.Rendering.Universal.RenderPassEvent.BeforeRenderingPostProcessing))
        {
            // Drawn before Draw.Matrix is set, so the playhead line stays in world space and does
            // not scroll with the timeline.
            var startPos = startTimePos;
            var endPos = startPos + Vector3.up * middleLineLength;
            Draw.Line(endPos, startPos, middleLineColor);


            // Everything after this is in the timeline's local space, so it scrolls with
            // UpdatePosition.
            Draw.Matrix = transform.localToWorldMatrix;


            var barLength = barWidth;
            var lengthPerBeat = (barWidth / DivisionsPerBar);

            // Draws one bar's opening line, then its subdivisions. Each subdivision is tested
            // against the screen on its own, so a partly visible bar still draws its visible
            // lines.
            void DrawBars(Vector3 startPos, Vector3 screenPos, Vector3 worldPos)
            {
                // Only the bar's opening line uses this test; subdivision lines recompute their
                // own screen positions.
                var noExtraBottomLines = IsOutOfBounds(screenPos);

                var offset = Vector3.up * barLineLength;

                if(!noExtraBottomLines) 
                    Draw.Line(startPos, startPos + offset, barLineColor);
                
                // Starts at 1 and ends at DivisionsPerBar, so the last line falls on the next
                // bar's start.
                for (int barDivision = 1; barDivision <= DivisionsPerBar; barDivision++)
                {
                    var barStart = startPos + barDivision * (Vector3.right * lengthPerBeat);

                    worldPos = transform.TransformPoint(barStart);
                    screenPos = cam.WorldToScreenPoint(worldPos);
                    if (IsOutOfBounds(screenPos)) continue;
                    // Lines on whole beats (every beatSnapDivisor-th division) are twice as long;
                    // with divisor 1 every line is a beat line.
                    var lineLength = barDivision % (beatSnapDivisor) == 0 ? beatLineLength * 2f : beatLineLength;

                    var up = barStart + Vector3.up * lineLength;
                    barStart += Vector3.down * lineLength;
                    var color = beatLineColor;

                    // Later checks override earlier ones. Example with divisor 4: divisions 2, 10
                    // and 14 are dimmed to 0.7; 3, 6, 9 and 15 to 0.5; 4, 8, 12 and 16 stay full.
                    // Division 6 is dimmed by the multiple-of-3 rule.
                    if (barDivision % 2 == 0)
                        color = beatLineColor * 0.7f;

                    if (barDivision % 3 == 0)
                        color = beatLineColor * 0.5f;

                    if (barDivision % beatSnapDivisor == 0)
                        color = beatLineColor;

                    Draw.Line(barStart, up, color);
                }

            }

            // Square caps are set for the bottom line and the grid; hold lines switch to round
            // caps in their own scope.
            Draw.LineEndCaps = LineEndCap.Square;

            // The extra 100 units carry the bottom line past the end of the song.
            Draw.Line(Vector3.zero, Vector3.right * (totalWidth + 100), bottomLineColor);

            if (drawToLeft)
                Draw.Line(Vector3.zero, -Vector3.right * (totalWidth + 100), bottomLineColor);

            // Marks where playable time ends, measured after subtracting the offset.
            var playableLineStartPos = TimeToPos(playableSongLength);
            var playableLineEndPos = playableLineStartPos + Vector3.up * middleLineLength;
            Draw.Line(playableLineEndPos, playableLineStartPos, Color.black);


            // Bars start at the timing-point offset, and 16 extra bars keep the grid covering the
            // view past barCount.
            for (int i = 0; i < barCount + 16; i++)
            {
                var barStart = new Vector3(i * barLength, 0f) + TimeLengthToWidth(timingPointOffset) * Vector3.right;

                var worldPos = transform.TransformPoint(barStart);
                var screenPos = cam.WorldToScreenPoint(worldPos);

                DrawBars(barStart, screenPos, worldPos);
            }

            // Mirrors the loop above, drawing leftwards from the timing point so the grid covers
            // time before it.
            if (drawToLeft)
            {
                for (int i = 0; i < drawToLeftBarCount; i++)
                {
                    var barStart = TimeLengthToWidth(timingPointOffset) * Vector3.right - new Vector3(i * barLength, 0f);

                    var worldPos = transform.TransformPoint(barStart);
                    var screenPos = cam.WorldToScreenPoint(worldPos);

                    DrawBars(barStart, screenPos, worldPos);
                }
            }

            // Timing points are drawn as dashed vertical lines centred on the bottom line, at
            // their time minus the offset.
            if (songEditor.song != null)
            {
                using (Draw.StyleScope)
                {
                    Draw.Thickness = timingPointThickness;
                    Draw.UseDashes = true;
                    var timingPointLineHeight = timingPointHeight / 2f;
                    foreach (var timingPoint in songEditor.song.timingPoints)
                    {
                        var timingPointOffsetWidth = TimeToPos(timingPoint.timeInSec - songOffset);
                        Draw.Line(timingPointOffsetWidth + Vector3.up * timingPointLineHeight,
                            timingPointOffsetWidth - Vector3.up * timingPointLineHeight, timingPointColor);
                    }
                }
            }

            // With map objects hidden, notes, hold lines and events are not drawn, no hitsounds
            // play, and DrawAdditionalShapes is not invoked.
            if (!drawMapObjects) return;

            // A sorted copy is iterated, so notes are drawn in time order, and later-timed notes
            // draw over earlier ones.
            foreach (var note in notes.OrderBy(note => note.time).ToList())
            {
                var pos = GetNotePos(note);
                var color = note.side == NoteSide.Right ? rightNoteColor : leftNoteColor;
                var worldPos = transform.TransformPoint(pos);
                var screenPos = cam.WorldToScreenPoint(worldPos);
                // The continue comes before the hitsound check, so a note off screen is neither
                // drawn nor sounded on this frame.
                if (IsOutOfBounds(screenPos)) continue;

                // Both the single selection and box-selected notes get the dashed ring.
                if (ReferenceEquals(note, selectedNote) || boxSelectedNotes.Contains(note))
                {
                    using (Draw.Scope)
                    {
                        var dashStyle = Draw.DashStyle;
                        dashStyle.type = DashType.Rounded;
                        // Tying the dash offset to Time.time makes the ring's dashes crawl each
                        // frame.
                        dashStyle.offset = Time.time;
                        Draw.DashStyle = dashStyle;
                        Draw.UseDashes = true;
                        Draw.Ring(pos, noteRadius + 0.25F, 0.025F, color);
                    }
                }

                var radius = noteRadius;

                // The pop animation only runs inside the notePlayTime window after the note's
                // time.
                if (SongTime >= note.timeInSec &&
                    SongTime < note.timeInSec + notePlayTime)
                {
                    (float, float) GetLerpData()
                    {
                        var animFrom = note.timeInSec;
                        var animTo = note.timeInSec + notePlayTime;

                        var songTime = SongTime - animFrom;
                        var lengthTime = animTo - animFrom;

                        var t = songTime / lengthTime;

                        return (radius, t);
                    }

                    var (_, t) = GetLerpData();
                    // Example: notePlayTime 0.1 s and 0.05 s past the note gives t = 0.5 and ease
                    // 0.875, so the radius is 0.35 + (0.25 − 0.35) × 0.875 = 0.2625.
                    radius = Mathf.Lerp(notePlayRadius, noteRadius, EaseOutCubic(t));
                }

                // Each pending note sounds once, when the playhead reaches it during playback.
                // Hold ends are skipped, so a hold plays a single hit at its start.
                if (!songEditor.IsPaused && note.type != NoteType.HoldEnd &&
                    SongTime >= note.timeInSec &&
                    notesSoundUnplayed.Contains(note))
                {
                    AudioManager.Play(noteHitsound, 1F, 0.7F);
                    notesSoundUnplayed.Remove(note);
                }

                // Reverse notes draw as rings; other known types draw as filled discs.
                switch (note.type)
                {
                    case NoteType.Normal:
                        Draw.Disc(pos, radius, color);
                        break;
                    case NoteType.Reverse:
                        Draw.Ring(pos, radius, color);
                        break;
                    case NoteType.HoldStart:
                        Draw.Disc(pos, radius, color);
                        break;
                    case NoteType.HoldEnd:
                        Draw.Disc(pos, radius, color);
                        break;
                    default:
                        break;
                }
            }

            using (Draw.Scope)
            {
                Draw.Thickness = holdLineThickness;
                Draw.LineEndCaps = LineEndCap.Round;

                // Draws a line from each hold start to its connected note, in its side's colour,
                // within a scope that sets hold thickness and round caps.
                foreach (var startNote in notes.Where(note => note.type == NoteType.HoldStart).ToArray())
                {
                    var start = GetNotePos(startNote);
                    var end = GetNotePos(startNote.holdConnectedNote);

                    var color = startNote.side == NoteSide.Right ? rightNoteColor : leftNoteColor;

                    Draw.Line(start, end, color);
                }
            }


            // Events sit on the bottom line (y = 0) at their time minus the offset.
            foreach (var songEvent in songEvents)
            {
                var pos = TimeToPos(songEvent.timeInSec - songOffset);
                Draw.Disc(pos, eventRadius, eventColor);
                if (ReferenceEquals(songEvent, selectedSongEvent))
                {

                    using (Draw.Scope)
                    {
                        var dashStyle = Draw.DashStyle;
                        dashStyle.type = DashType.Rounded;
                        dashStyle.offset = Time.time;
                        Draw.DashStyle = dashStyle;
                        Draw.UseDashes = true;
                        Draw.Ring(pos, eventRadius + 0.25F, 0.025F, eventColor);
                    }
                }
            }
            
            DrawAdditionalShapes?.Invoke();
        }
    }

    /// <summary>
    /// Resetting the hitsounds keeps notes passed while objects were hidden from all sounding when
    /// they are shown again.
    /// </summary>
    public void ToggleMapObjects(bool on)
    {
        drawMapObjects = on;
        ResetNoteHitsounds();
    }

    /// <summary>
    /// Maps 0..1 to 0..1 with a fast start and slow end, for example 0.5 to 0.875.
    /// </summary>
    private float EaseOutCubic(float x)
    {
        return 1f - Mathf.Pow(1 - x, 3);
    }

    private void Update()
    {
        // Width and scroll end are refreshed before the drag and move steps below, which convert
        // mouse positions with them.
        totalWidth = totalBarCount * barWidth;

        endTimePos = startTimePos + Vector3.left * totalWidth;

        BoxSelectDrag();
        
        var mousePos = Mouse.current.position.ReadValue();
        var mouseWorldPos = mainCam.ScreenToWorldPoint(mousePos);
        // Either a single note or an event moves, depending on which one is selected; SelectNote
        // clears the event when it picks a note.
        MoveSelectedNote(mouseWorldPos);
        MoveSelectedEvent(mouseWorldPos);

        // Runs after MoveSelectedNote, so the group follows the anchor's updated time in the same
        // frame.
        MoveBoxSelectedNotes();
    }

    /// <summary>
    /// Converts the mouse x to a snapped time in ms and moves the selected note there, unless the
    /// slot is taken or a hold note would cross a neighbour.
    /// </summary>
    private void MoveSelectedNote(Vector3 mouseWorldPos)
    {
        if (canMoveSelected && selectedNote != null)
        {
            float newTime;
            // With a timing point, snapping is done in ms after adding the offset, so the grid is
            // aligned to the timing point. Without one, seconds are snapped before the offset is
            // added.
            if (currentTimingPoint != null)
                newTime = SnapTimeMs(PosToTime(mouseWorldPos) * 1000f + songOffsetMs);
            else newTime = SnapTime(PosToTime(mouseWorldPos)) * 1000f + songOffsetMs;

            // The selected note is included in this check, so a cursor over the note's own snapped
            // slot leaves it unchanged.
            var foundNote =
                notes.Any(note => note.side == selectedNote.side && Math.Abs(SnapTimeMs(note.time) - SnapTimeMs(newTime)) <= TimePerBeat);

            if (!foundNote)
            {
                // Normal and reverse notes move freely. A hold start or end has to stay strictly
                // between its previous and next same-side neighbours, so a hold cannot be dragged
                // past other notes.
                if (!(selectedNote.type == NoteType.HoldStart || selectedNote.type == NoteType.HoldEnd) || 
                    (!(selectedNoteNeighbours.prev != null && newTime <= selectedNoteNeighbours.prev.time) && 
                     !(selectedNoteNeighbours.next != null && newTime >= selectedNoteNeighbours.next.time)))
                {
                    // The time is rounded to whole ms and kept between the offset and the last
                    // snap slot one step before the song's end.
                    selectedNote.time = Mathf.Clamp(
                        newTime.Round(), 
                        songOffsetMs, 
                        SnapTimeMs(songLength * 1000f - TimePerBeat * 1000f));
                }
            }
        }
    }

    /// <summary>
    /// Places each box-selected note at the anchor's time plus its stored offset. It relies on
    /// selectedNote being the anchor chosen when the drag started.
    /// </summary>
    private void MoveBoxSelectedNotes()
    {
        if (!canMoveSelected) return;
        if (boxSelectedNotes.Count <= 0) return;
        for (var i = 0; i < boxSelectedNotes.Count; i++)
        {
            var note = boxSelectedNotes[i];
            var offset = boxSelectedNoteOffsets[i];

            // Offsets were stored in ms relative to the anchor, so the group keeps its spacing as
            // the anchor moves.
            var newTime = selectedNote.time + offset;

            newTime = Mathf.Clamp(newTime.Round(), songOffsetMs, SnapTimeMs(songLength * 1000f - TimePerBeat * 1000f));

            // A note whose target slot is already occupied on its side stays put this frame, so
            // the group can temporarily lose its spacing.
            var foundNote =
                notes.Any(note1 => note1.side == note.side && Math.Abs(SnapTimeMs(note1.time) - SnapTimeMs(newTime)) <= TimePerBeat);

            if (!foundNote)
            {
                note.time = newTime;
            }
        }
    }

    /// <summary>
    /// Works like MoveSelectedNote, except that the event slot check runs on the offset-included
    /// time, and it returns early rather than skipping.
    /// </summary>
    private void MoveSelectedEvent(Vector3 mouseWorldPos)
    {
        if (canMoveSelected && selectedSongEvent != null)
        {
            float newTime;

            // newTime is kept without the offset here so that both branches can add it back in one
            // place below.
            if (currentTimingPoint != null)
                newTime = SnapTimeMs(PosToTime(mouseWorldPos) * 1000f + songOffsetMs) - songOffsetMs;
            else newTime = SnapTime(PosToTime(mouseWorldPos)) * 1000f;

            // Any event in a snap slot near the target blocks the move, including the dragged
            // event itself.
            if (songEvents.Any(e => Math.Abs(SnapTimeMs(e.time) - SnapTimeMs(newTime + songOffsetMs)) <= TimePerBeat)) return;

            newTime += songOffsetMs;

            selectedSongEvent.time = Mathf.Clamp(newTime.Round(), songOffsetMs, SnapTimeMs(songLength * 1000f - TimePerBeat * 1000f));
        }
    }
    
    /// <summary>
    /// Returns how far the grid must shift so that a slot lands on the timing point. Example: a
    /// point at 1.3 s with a 0.125 s step snaps to 1.25, giving −0.05, and SnapTime then adds 0.05
    /// back.
    /// </summary>
    private float TimingPointSnapOffset()
    {
        if (currentTimingPoint == null) return 0;
        var timingPointTime = currentTimingPoint.timeInSec;
        return Snap(timingPointTime, TimePerBeat) - timingPointTime;
    }

    /// <summary>
    /// Snaps seconds to the step, then shifts the result by the timing-point offset.
    /// </summary>
    public float SnapTime(float time)
    {
        return Snap(time, TimePerBeat) - TimingPointSnapOffset();
    }
    
    /// <summary>
    /// Same as SnapTime, with the step and the shift scaled to milliseconds.
    /// </summary>
    private float SnapTimeMs(float time)
    {
        return Snap(time, TimePerBeat * 1000f) - TimingPointSnapOffset() * 1000f;
    }

    /// <summary>
    /// Rounds to the nearest multiple. Example: 1.3 with 0.125 gives round(10.4) = 10, so 1.25.
    /// </summary>
    private static float Snap(float value, float snapSize)
    {
        return Mathf.Round(value / snapSize) * snapSize;
    }

    /// <summary>
    /// Clears canBoxSelect once the minimum hold time has passed, so the release handler will
    /// perform the box selection.
    /// </summary>
    private IEnumerator BoxSelectWaitCoroutine(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        canBoxSelect = true;
    }

    /// <summary>
    /// Resizes the selection rectangle each frame from the press point to the mouse, while a box
    /// drag is in progress.
    /// </summary>
    private void BoxSelectDrag()
    {
        if(initialSelectionScreenPosition == null) return;
        var mousePos = Mouse.current.position.ReadValue();
        var worldScreenPos = mainCam.ScreenToWorldPoint(mousePos);
        // The press point is converted again each frame, so it follows any camera movement.
        var worldStartPos = (Vector2)mainCam.ScreenToWorldPoint(initialSelectionScreenPosition.Value);
        var dragBounds = (Vector2)worldScreenPos - worldStartPos;

        selectionRectangle.transform.position = worldStartPos;

        // Drag extents are made positive and the direction is shown by mirroring scale. A
        // horizontal sign is mirrored on the Y scale and a vertical one on the X scale.
        if (dragBounds.x < 0)
        {
            dragBounds.x = -dragBounds.x;
            selectionRectangle.transform.localScale = selectionRectangle.transform.localScale.WithY(-1);
        }
        else
        {
            selectionRectangle.transform.localScale = selectionRectangle.transform.localScale.WithY(1); 
        }
        
        if (dragBounds.y < 0)
        {
            dragBounds.y = -dragBounds.y;
            selectionRectangle.transform.localScale = selectionRectangle.transform.localScale.WithX(1);
        }
        else
        {
            selectionRectangle.transform.localScale = selectionRectangle.transform.localScale.WithX(-1); 
        }
        
        // Width takes the vertical extent and Height the horizontal, matching the swapped axes in
        // the scale flips above.
        selectionRectangle.Width = dragBounds.y;
        selectionRectangle.Height = dragBounds.x;
    }

    /// <summary>
    /// Selects notes whose lane positions fall inside the world rectangle between the two points. A
    /// time range filter runs first, so only notes in that span get a position test.
    /// </summary>
    private void BoxSelectNotes(Vector2 startPos, Vector2 endPos)
    {
        // Converted to ms with the offset added, so the range can be compared with note times
        // directly.
        var fromTime = PosToTime(startPos) * 1000 + songOffsetMs;
        var toTime = PosToTime(endPos) * 1000 + songOffsetMs;

        var leftLimit = Mathf.Min(fromTime, toTime);
        var rightLimit = Mathf.Max(fromTime, toTime);

        var inTimeBounds = notes.Where(note => note.time >= leftLimit && note.time <= rightLimit);
        var selectRect = new Rect();

        selectRect.xMin = Mathf.Min(startPos.x, endPos.x);
        selectRect.xMax = Mathf.Max(startPos.x, endPos.x);
        
        selectRect.yMin = Mathf.Min(startPos.y, endPos.y);
        selectRect.yMax = Mathf.Max(startPos.y, endPos.y);
        // Without Ctrl the box replaces the current selection; with Ctrl it adds to it.
        if (!EditorFunctionButtons.CtrlPressed)
            boxSelectedNotes.Clear();
        foreach (var note in inTimeBounds)
        {
            var pos = note.GetPosition(Vector3.right * totalWidth, songLength, songOffset);
            var height = note.side == NoteSide.Right ? rightNoteHeight : leftNoteHeight;
            pos += Vector3.up * height;
            var worldPos = transform.TransformPoint(pos);
            // The test uses world x and y; the z of worldPos is ignored by Rect.Contains.
            if(!selectRect.Contains(worldPos)) continue;
            if(boxSelectedNotes.Contains(note)) continue;
            boxSelectedNotes.Add(note);
        }

        // A box that catches one note turns it into a normal single selection, so its own settings
        // panel opens.
        if (boxSelectedNotes.Count == 1)
        {
            SelectNote(boxSelectedNotes[0]);
            ui.ShowNoteSettings(selectedNote);
            ui.HideEventSettings();
            boxSelectedNotes.Clear();
        }
        else if (boxSelectedNotes.Count > 0)
        {
            ui.ShowMultipleNoteSettings();
            ui.HideEventSettings();
        }
    }

    /// <summary>
    /// Clearing canMoveSelected also records an end time for the current item, through the property
    /// setter.
    /// </summary>
    private void BoxUnselectNotes(bool hideSettings = true)
    {
        boxSelectedNotes.Clear();
        canMoveSelected = false;
        if(hideSettings) 
            ui.HideNoteSettings();
    }

    /// <summary>
    /// Handles the select button. A press picks a note, an event, or starts a box selection. A
    /// release either finishes a drag (with an undo step) or, after a short click, opens settings.
    /// </summary>
    public void SelectNotes(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        var mousePos = Mouse.current.position.ReadValue();
        
        var mouseWorldPos = mainCam.ScreenToWorldPoint(mousePos).WithZ(0f);

        // Presses over UI are ignored, so clicks on panels do not change the timeline selection.
        if (ctx.started && !IsMouseOverUI())
        {
            var potentiallySelectedNote = GetNoteNearMouse();
            
            // A press on a note that is already box-selected either removes it from the group
            // (with Ctrl) or makes it the anchor of a group drag.
            if (potentiallySelectedNote != null && boxSelectedNotes.Count > 0 && boxSelectedNotes.Contains(potentiallySelectedNote))
            {
                if (EditorFunctionButtons.CtrlPressed)
                {
                    selectedNote = null;
                    boxSelectedNotes.Remove(potentiallySelectedNote);
                }
                else
                {
                    // Dragging the whole group is enabled only after holdSelectTime, like a single
                    // note.
                    SelectNote(potentiallySelectedNote);
                    canMoveSelected = false;
                    canMoveCoroutine = StartCoroutine(CanMoveNoteCoroutine(holdSelectTime));
                    
                    // Offsets are taken now from the anchor's current time, and
                    // MoveBoxSelectedNotes adds them to the anchor's later times.
                    boxSelectedNoteOffsets = new float[boxSelectedNotes.Count];
                    for (var i = 0; i < boxSelectedNotes.Count; i++)
                    {
                        var note = boxSelectedNotes[i];
                        boxSelectedNoteOffsets[i] = note.time - selectedNote.time;
                    }
                }
                
                return;
            }

            // Kept so that a Ctrl-click can turn the previous single selection into the start of a
            // group.
            var previouslySelectedNote = selectedNote;
            
            SelectNote(potentiallySelectedNote);
            
            // No note under the mouse: the next fallback is an event, and after that a box
            // selection.
            if (selectedNote == null)
            {
                DeselectNote();
                
                // Selecting an event clears any group and starts the same hold-to-drag timer used
                // for notes.
                selectedSongEvent = GetEventNearMouse();
                if (selectedSongEvent != null)
                {
                    BoxUnselectNotes(true);
                    
                    canMoveSelected = false;
                    canMoveCoroutine = StartCoroutine(CanMoveNoteCoroutine(holdSelectTime));
                }

                // Empty space starts a box selection. Without Ctrl the current group is cleared
                // first.
                if (selectedNote == null && selectedSongEvent == null)
                {
                    if (!EditorFunctionButtons.CtrlPressed)
                        BoxUnselectNotes(true);
                    
                    selectedSongEvent = null;
                    ui.HideEventSettings();

                    // The rectangle starts at the press point; initialSelectionScreenPosition
                    // switches on BoxSelectDrag.
                    selectionRectangle.transform.position = mouseWorldPos;
                    initialSelectionScreenPosition = mousePos;
                    // Box selection is armed only after holdBoxSelectMinTime; any previous timer
                    // is stopped so it cannot arm this one early.
                    canBoxSelect = false;

                    if (boxSelectWaitCoroutine != null)
                        StopCoroutine(boxSelectWaitCoroutine);
                    boxSelectWaitCoroutine = StartCoroutine(BoxSelectWaitCoroutine(holdBoxSelectMinTime));
                }
            }
            else
            {
                // A Ctrl-click on a note adds it to the group instead of starting a drag.
                if (EditorFunctionButtons.CtrlPressed)
                {
                    // If no group exists yet, the note that was selected before joins too, so two
                    // Ctrl-clicks make a two-note group.
                    if (boxSelectedNotes.Count == 0 && previouslySelectedNote != null)
                        boxSelectedNotes.Add(previouslySelectedNote);

                    if (!boxSelectedNotes.Contains(selectedNote))
                        boxSelectedNotes.Add(selectedNote);
                    
                    // Nulling the handle makes the release branch skip its click handling for this
                    // press.
                    canMoveCoroutine = null;
                    
                    ui.ShowMultipleNoteSettings();
                    ui.HideEventSettings();
                    
                    return;
                }
                
                // A plain click on a note drops the group and any event, keeping the settings
                // panel, which the release then fills.
                BoxUnselectNotes(false);
                selectedSongEvent = null;
                canMoveSelected = false;
                canMoveCoroutine = StartCoroutine(CanMoveNoteCoroutine(holdSelectTime));
            }
        }
        else if (ctx.canceled)
        {
            // The release branch for a selected note or event is skipped when the pointer is over
            // UI.
            if ((selectedNote != null || selectedSongEvent != null) && !IsMouseOverUI())
            {
                // The timer handle is set and dragging is not yet allowed, so the press was
                // shorter than holdSelectTime: it counts as a click that opens settings.
                if (canMoveCoroutine != null && !canMoveSelected)
                {
                    if (boxSelectedNotes.Count > 0 && !EditorFunctionButtons.CtrlPressed)
                        BoxUnselectNotes(true);
                    
                    StopCoroutine(canMoveCoroutine);
                    
                    if (selectedNote != null)
                    {
                        ui.ShowNoteSettings(selectedNote);
                    }
                    else if(selectedSongEvent != null)
                    {
                        ui.HideNoteSettings();
                        ui.ShowEventSettings(selectedSongEvent);
                    }
                    else
                    {
                        DeselectEverything();
                    }
                }
                
                // Releasing after a drag ends it. The 5 ms threshold keeps a drag that went
                // nowhere from adding an undo step.
                if (canMoveSelected)
                {
                    canMoveSelected = false;

                    if (selectedStartMovingTime != null && selectedEndMovingTime != null &&
                        Math.Abs(selectedStartMovingTime.Value - selectedEndMovingTime.Value) > 5f)
                    {
                        CreateUndoState(preparedUndoState);
                    }
                }
            }
            else if (initialSelectionScreenPosition != null)
            {
                // A box selection only applies if the press lasted at least holdBoxSelectMinTime;
                // otherwise the release just hides the rectangle.
                if (canBoxSelect)
                {
                    var worldStartPos = mainCam.ScreenToWorldPoint(initialSelectionScreenPosition.Value);
                    BoxSelectNotes(worldStartPos, mouseWorldPos);
                }
                
                // The rectangle is parked far away rather than disabled.
                selectionRectangle.transform.position = Vector3.one * 999f;
                initialSelectionScreenPosition = null;
            }
        }
    }
    
    /// <summary>
    /// Fires canMoveSelected = true after the delay, which takes the undo snapshot and starts drag
    /// handling in Update.
    /// </summary>
    private IEnumerator CanMoveNoteCoroutine(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        canMoveSelected = true;
    }

    /// <summary>
    /// Raycasts all EventSystem raycasters at the mouse; any hit counts as over UI.
    /// </summary>
    private static bool IsMouseOverUI()
    {
        var pointerEventData = new PointerEventData(EventSystem.current) 
        { 
            pointerId = -1, 
            position = Mouse.current.position.ReadValue()
        };
        
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, results);
        
        return results.Count > 0;
    }


    /// <summary>
    /// Passing null clears the selection and leaves neighbours and event selection unchanged; a
    /// note clears the event selection.
    /// </summary>
    private void SelectNote(TimelineNote note)
    {
        selectedNote = note;
        if (selectedNote != null)
        {
            selectedSongEvent = null;
            ui.HideEventSettings();
            // Neighbours are the closest same-side notes strictly before and after the selected
            // one. A note at the exact same time is neither.
            var closestNotes = notes.Where(n => n.side == selectedNote.side && !ReferenceEquals(n, selectedNote))
                .OrderBy(n => n.time).ToList();
            var next = closestNotes.FirstOrDefault(n => n.time > selectedNote.time);
            var prev = closestNotes.LastOrDefault(n => n.time < selectedNote.time);
            selectedNoteNeighbours = (prev, next);
        }
    }

    /// <summary>
    /// Clearing canMoveSelected here also stops any drag in progress.
    /// </summary>
    private void DeselectNote()
    {
        selectedNote = null;
        canMoveSelected = false;
        ui.HideNoteSettings();
    }

    /// <summary>
    /// Clears the single note, the group and the event, and hides both panels.
    /// </summary>
    private void DeselectEverything()
    {
        DeselectNote();
        BoxUnselectNotes(true);
        selectedSongEvent = null;
        ui.HideNoteSettings();
        ui.HideEventSettings();
    }
    
    /// <summary>
    /// If no event near mouse this will return null
    /// </summary>
    private SongEvent GetEventNearMouse()
    {
        var mousePos = Mouse.current.position.ReadValue();

        var worldMousePos = mainCam.ScreenToWorldPoint(mousePos);

        // Picks the event nearest the mouse by squared world distance; events are placed on the
        // bottom line.
        SongEvent closestEvent = null;
        var closestDist = float.PositiveInfinity;

        foreach (var songEvent in songEvents)
        {
            var position = transform.TransformPoint(TimeToPos(songEvent.timeInSec - songOffset));

            var dist = (position - worldMousePos).sqrMagnitude;
            
            if (dist < closestDist)
            {
                closestEvent = songEvent;
                closestDist = dist;
            }
        }
        
        // Returns null when the list is empty or the nearest squared distance exceeds
        // selectRadius² by more than 100.
        return closestDist - 100f > selectRadius * selectRadius ? null : closestEvent;
    }

    /// <summary>
    /// Linear and unclamped: the fraction time / songLength of totalWidth along local x. Example:
    /// 90 s into a 180 s song with width 900 gives x = 450.
    /// </summary>
    public Vector3 TimeToPos(float time)
    {
        return Vector3.LerpUnclamped(Vector3.zero, Vector3.right * totalWidth, time / songLength);
    }

    /// <summary>
    /// Converts a duration in seconds to local width at the current zoom, with no offset applied.
    /// </summary>
    public float TimeLengthToWidth(float len)
    {
        var widthPerSecond = totalWidth / songLength;
        return widthPerSecond * len;
    }

    /// <summary>
    /// Pairs the note with a hold end. It uses the selection's next neighbour, so it relies on
    /// changedNote being the selected note.
    /// </summary>
    public void ChangeToHoldNote(TimelineNote changedNote)
    {
        CreateUndoState();
        
        var next = selectedNoteNeighbours.next;

        // If there is no next note or it already starts a hold, a new hold end is added one beat
        // later. TimePerBeat × beatSnapDivisor is 60 / BPM, for example 0.5 s at 120 BPM.
        if (next == null || next.type == NoteType.HoldStart)
        {
            var nextFakeNote = AddNoteAtSecond(changedNote.timeInSec + (TimePerBeat * beatSnapDivisor), NoteType.HoldEnd, changedNote.side);
            ConnectHoldNotes(changedNote, nextFakeNote);
        }
        else
        {
            // Otherwise the existing next note becomes the hold end.
            next.type = NoteType.HoldEnd;
            ConnectHoldNotes(changedNote, next);
        }
    }

    public void ChangeFromHoldNote(TimelineNote changedNote)
    {
        CreateUndoState();
        
        // The end note reverts to normal and both links are cleared.
        var next = changedNote.holdConnectedNote;

        if (next == null)
        {
            Debug.LogError("NextNote is null when trying to change from hold note, this shouldn't happen");
            return;
        }

        next.type = NoteType.Normal;

        DisconnectHoldNotes(changedNote, next);
    }

    /// <summary>
    /// Flips the side of the note under the mouse, unless the other side already has a note within
    /// 5 ms of it.
    /// </summary>
    public void ChangeNoteSide(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;

        var closest = GetNoteNearMouse();
        
        if (closest != null)
        {
            var time = closest.time;
            
            var note = notes.Find(note => note.side != closest.side && Math.Abs(note.time - time) < 5f);

            if (note == null)
            {
                ContextAwareChangeSide(closest);
            }
        }
    }

    /// <summary>
    /// Change side of note and pair if HoldStart or HoldEnd
    /// </summary>
    public void ContextAwareChangeSide(TimelineNote note, bool createUndo = true)
    {
        // The hold partner is flipped along with the note, so a hold never spans both sides.
        if (createUndo)
            CreateUndoState();

        note.side = note.GetOppositeSide();

        if ((note.type == NoteType.HoldStart || note.type == NoteType.HoldEnd) && note.holdConnectedNote != null)
            note.holdConnectedNote.side = note.holdConnectedNote.GetOppositeSide();

    }

    public void ChangeMultipleNotesSides()
    {
        CreateUndoState();
        // Starts from the group and adds each hold note's partner that is not already selected, so
        // every hold moves as a whole.
        var stackedNotes = new List<TimelineNote>(boxSelectedNotes);
        foreach (var note in boxSelectedNotes)
        {
            if(note.type == NoteType.Normal || note.type == NoteType.Reverse || boxSelectedNotes.Contains(note.holdConnectedNote)) continue;
            stackedNotes.Add(note.holdConnectedNote);
        }
        
        foreach (var note in stackedNotes)
        {
            note.side = note.GetOppositeSide();
        }

        // Re-sorts and re-pairs holds after the side changes.
        PostProcessHoldNotes();
    }

    /// <summary>
    /// A right-click places a note at the snapped time under the mouse, or removes one already in
    /// that slot.
    /// </summary>
    public void AddNoteRightClick(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;

        // The snapshot is taken before the toggle, so both adding and removing can be undone.
        CreateUndoState();

        var mousePos = Mouse.current.position.ReadValue();
        var mouseWorldPos = mainCam.ScreenToWorldPoint(mousePos);

        float time;

        if (currentTimingPoint != null)
            time = SnapTimeMs(PosToTime(mouseWorldPos) * 1000f + songOffsetMs);
        else time = SnapTime(PosToTime(mouseWorldPos)) * 1000f + songOffsetMs;

        // Below the timeline's origin gives side value 1, the same value AddNoteAtSide uses for
        // left.
        var side = (NoteSide)(mouseWorldPos.y < transform.position.y ? 1 : 0);

        // A same-side note within 5 ms of the slot is removed instead of adding another.
        var existingNote = notes.FirstOrDefault(note => Math.Abs(note.time - time) < 5f && note.side == side);

        if (existingNote != null)
        {
            RemoveNote(existingNote);

            return;
        }

        TryAddNote(time, side, NoteType.Normal);
    }

    /// <summary>
    /// Adds a note at the playhead, converted to ms and not snapped.
    /// </summary>
    public void AddNoteAtSide(bool left)
    {
        CreateUndoState();
        
        var songTime = SongTime * 1000f;
        var side = (NoteSide)(left ? 1 : 0);
        
        TryAddNote(songTime, side, NoteType.Normal);
    }

    /// <summary>
    /// Adds a note unless the same side has one within 1 ms, returning null in that case. The new
    /// note becomes the selection, with its settings shown.
    /// </summary>
    private TimelineNote TryAddNote(float time, NoteSide side, NoteType type)
    {
        var any = notes.Any(note => Math.Abs(note.time - time) < 1f && note.side == side);

        if (any)
        {
            return null;
        }
        
        var note = AddNoteAtMs(time, type, side);

        selectedSongEvent = null;

        ui.HideEventSettings();

        SelectNote(note);
        ui.ShowNoteSettings(note);

        // A note placed ahead of the playhead is queued so it will sound when played.
        if (note.timeInSec >= SongTime)
        {
            notesSoundUnplayed.Add(note);
        }

        return note;
    }

    public void PressDelete(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;
        ContextAwareRemove();
    }

    /// <summary>
    /// Deletes the selected event, then either the single note or the whole group. An event and
    /// notes can both go in one call, with separate undo steps.
    /// </summary>
    public void ContextAwareRemove()
    {
        if (selectedSongEvent != null)
        {
            CreateUndoState();
            
            songEvents.Remove(selectedSongEvent);
            selectedSongEvent = null;

            ui.HideEventSettings();
        }

        // With no group, only the single selected note is removed.
        if (boxSelectedNotes.Count <= 0)
        {
            if (selectedNote != null)
            {
                CreateUndoState();

                RemoveNote(selectedNote);
                DeselectNote();
                ui.HideNoteSettings();
            }

            return;
        }

        CreateUndoState();

        // RemoveNote also removes hold partners. Their deleted flag makes the later entry for the
        // same partner a no-op.
        foreach (var note in boxSelectedNotes.OrderBy(n => n.time))
        {
            RemoveNote(note);
            DeselectNote();
            ui.HideNoteSettings();
        }
        boxSelectedNotes.Clear();
    }

    /// <summary>
    /// Removes a note; for a hold start or end it also removes the connected partner. Both are
    /// marked deleted so repeat calls return early.
    /// </summary>
    private void RemoveNote(TimelineNote note)
    {
        if(note == null || note.deleted) return;
        
        if (note.holdConnectedNote != null)
        {
            if (note.type == NoteType.HoldStart || note.type == NoteType.HoldEnd)
            {
                note.holdConnectedNote.deleted = true;
                notes.Remove(note.holdConnectedNote);
            }
        }

        notes.Remove(note);
        note.deleted = true;
    }

    public void PressCopy(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;

        if (EditorFunctionButtons.CtrlPressed)
            ContextAwareCopy();
    }

    /// <summary>
    /// Copies the selected event, else the single note, else the group. Notes are stored with ms
    /// offsets from the earliest copied note.
    /// </summary>
    public void ContextAwareCopy()
    {
        if (selectedSongEvent != null)
        {
            copiedEvent = selectedSongEvent;
            ui.EnablePasteButton();
        }
        else
        {
            copiedEvent = null;

            if (boxSelectedNotes.Count <= 0)
            {
                if (selectedNote != null)
                {
                    // A single hold note is copied as a pair: both ends become the group, and the
                    // group path runs through recursion.
                    if (selectedNote.type == NoteType.HoldStart || selectedNote.type == NoteType.HoldEnd)
                    {
                        boxSelectedNotes.Clear();
                        boxSelectedNotes.Add(selectedNote);
                        boxSelectedNotes.Add(selectedNote.holdConnectedNote);
                        ContextAwareCopy();

                        return;
                    }

                    // A single plain note is stored with offset 0.
                    copiedNotes = new (TimelineNote, float)[1];
                    copiedNotes[0].Item1 = selectedNote;
                    copiedNotes[0].Item2 = 0;

                    ui.EnablePasteButton();
                }
            }
            else
            {
                // Missing hold partners are added so that no half-hold is copied. The group itself
                // is replaced, so the partners also show as selected.
                var holdNotes = new List<TimelineNote>(boxSelectedNotes);

                foreach (var note in boxSelectedNotes)
                {
                    if(note.type == NoteType.Normal || note.type == NoteType.Reverse || boxSelectedNotes.Contains(note.holdConnectedNote)) continue;
                    holdNotes.Add(note.holdConnectedNote);
                }
                
                boxSelectedNotes = holdNotes;
                
                copiedNotes = new (TimelineNote, float)[boxSelectedNotes.Count];
                // Sorted by time so that entry 0 is the earliest. Example: notes at 1000, 1250 and
                // 1500 ms give offsets 0, 250 and 500.
                var toCopy = boxSelectedNotes.OrderBy(n => n.time).ToArray();
                copiedNotes[0].Item1 = toCopy[0];
                copiedNotes[0].Item2 = 0;

                for (int i = 1; i < toCopy.Length; i++)
                {
                    var time = toCopy[i].time - toCopy[0].time;

                    copiedNotes[i] = new(toCopy[i], time);
                }

                ui.EnablePasteButton();
            }
        }
    }

    public void PressPaste(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;

        if (EditorFunctionButtons.CtrlPressed)
            ContextAwarePaste();
    }

    /// <summary>
    /// Pastes at the playhead in ms; an event on the clipboard takes priority over notes.
    /// </summary>
    public void ContextAwarePaste()
    {
        var time = SongTime * 1000f;

        if (copiedEvent != null)
        {
            PasteEvent(time);
        }
        else if (copiedNotes != null)
        {
            CreateUndoState();
            PasteNotes(time);
        }
    }

    /// <summary>
    /// An event within 10 ms of the playhead is overwritten; otherwise a clone is added at the
    /// playhead and selected.
    /// </summary>
    private void PasteEvent(float time)
    {
        var existingEvent = songEvents.FirstOrDefault(e => Math.Abs(e.time - time) < 10f);

        if (existingEvent != null)
        {
            CreateUndoState();
            
            // Only the fields are copied, and the existing time is put back.
            var existingTime = existingEvent.time;
            existingEvent.PasteFields(copiedEvent);
            // To fix tooltip time constantly rounding to 1 decimal point
            existingEvent.time = existingTime;
        }
        else
        {
            CreateUndoState();
            
            var eventToAdd = copiedEvent.Clone();
            eventToAdd.time = time;
            songEvents.Add(eventToAdd);
            selectedSongEvent = eventToAdd;
            BoxUnselectNotes(true);
            DeselectNote();
            ui.HideNoteSettings();
            ui.ShowEventSettings(eventToAdd);
        }
    }

    /// <summary>
    /// Places each copied note at time + its offset. Any same-side note near the target snap slot
    /// is replaced. The pasted notes become the new selection.
    /// </summary>
    private void PasteNotes(float time)
    {
        var pastedNotes = new List<TimelineNote>();
        foreach (var noteTuple in copiedNotes)
        {
            var note = noteTuple.Item1;
            var offset = noteTuple.Item2;

            var noteTime = time + offset;

            var existingNote = notes.FirstOrDefault(n =>
                n.side == note.side && Math.Abs(SnapTimeMs(n.time) - SnapTimeMs(noteTime)) <= TimePerBeat);

            if (existingNote != null)
            {
                RemoveNote(existingNote);
            }

            // TryAddNote also selects each note and queues its hitsound, so the selection is
            // finalised after the loop.
            var newNote = TryAddNote(noteTime, note.side, note.type);
            newNote.overrideAngle = note.overrideAngle;

            if (newNote.overrideAngle)
            {
                newNote.newAngle = note.newAngle;
            }
            
            pastedNotes.Add(newNote);
        }
        
        // Connects pasted hold starts and ends, since the clipboard keeps only type, side and
        // angle.
        PostProcessHoldNotes();

        boxSelectedNotes = pastedNotes;

        // A single pasted note becomes a normal selection; several become a group.
        if (boxSelectedNotes.Count == 1)
        {
            SelectNote(boxSelectedNotes[0]);
            ui.ShowNoteSettings(selectedNote);
            boxSelectedNotes.Clear();
        }
        else if (boxSelectedNotes.Count > 0)
        {
            ui.ShowMultipleNoteSettings();
        }
    }

    /// <summary>
    /// Adds an event at the playhead unless another is within 10 ms. Its colour is carried over
    /// from the latest event at or before that time.
    /// </summary>
    public void InsertEvent()
    {
        var time = SongTime * 1000f;

        var existingEvent = songEvents.Any(e => Math.Abs(e.time - time) < 10f);

        if (!existingEvent)
        {
            CreateUndoState();
            
            var previousEvent = songEvents.OrderBy(ev => ev.time).LastOrDefault(ev => ev.time <= time);
            // With no earlier event, the colour falls back to a fixed default.
            var color = previousEvent == null ? (Color)new Color32(65, 17, 67, 255) : previousEvent.colorChangeEvent.color;

            var newSongEvent = new SongEvent
            {
                colorChange = true,
                colorChangeEvent = new() { color = color },
                particles = false,
                particlesEvent = new TimedParticles
                {
                    duration = 0f,
                    particles = ParticlesLoader.GetParticles("SprinklesParticles")
                },
                time = time
            };

            songEvents.Add(newSongEvent);

            selectedSongEvent = newSongEvent;
            BoxUnselectNotes(true);
            DeselectNote();
            ui.HideNoteSettings();

            ui.ShowEventSettings(newSongEvent);
        }
    }

    /// <summary>
    /// If no note under mouse, this will return null
    /// </summary>
    private TimelineNote GetNoteNearMouse()
    {
        // Finds the note whose lane position is nearest the mouse by squared world distance, using
        // the same lane heights as drawing.
        var mousePos = Mouse.current.position.ReadValue();

        var worldMousePos = mainCam.ScreenToWorldPoint(mousePos);

        TimelineNote closestNote = null;
        float closestDist = Single.PositiveInfinity;
        
        foreach (var note in notes)
        {
            var position = transform.TransformPoint(note.GetPosition(Vector3.right * totalWidth, songLength, songOffset));
            var height = note.side == NoteSide.Right ? rightNoteHeight : leftNoteHeight;
            var dist = (position + Vector3.up * height - worldMousePos).sqrMagnitude;

            if (dist < closestDist)
            {
                closestNote = note;
                closestDist = dist;
            }
        }

        // Returns null when there are no notes or the nearest squared distance exceeds
        // selectRadius² by more than 100.
        return closestDist - 100f > selectRadius * selectRadius ? null : closestNote;
    }
    
    /// <summary>
    /// Returns seconds along the timeline (without the offset) for a world position. Only its
    /// horizontal placement matters.
    /// </summary>
    private float PosToTime(Vector3 pos)
    {
        // Moving the point onto the timeline's height makes the vertical mouse position
        // irrelevant.
        pos.y = transform.position.y;
        var local = transform.InverseTransformPoint(pos);
        // Clamping keeps the result between 0 and songLength.
        local.x = Mathf.Clamp(local.x, 0f, totalWidth);
        local.z = 0f;

        return InverseLerp(Vector3.zero, Vector3.right * totalWidth, local) * songLength;
    }

    /// <summary>
    /// Projects value onto the line a→b and returns the fraction. With a equal to b the denominator
    /// is zero, giving a non-finite float.
    /// </summary>
    public static float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
    {
        var ab = b - a;

        return Vector3.Dot(value - a, ab) / Vector3.Dot(ab, ab);
    }

    /// <summary>
    /// Replaces all notes with the song's right- and left-side notes. The undo history is cleared,
    /// since older snapshots belong to other data.
    /// </summary>
    public void LoadSongNotes(Song song)
    {
        void AddNotes(IEnumerable<Note> sideNotes, NoteSide side)
        {
            foreach (var note in sideNotes)
            {
                var timelineNote = new TimelineNote(note.time, note.type, side)
                {
                    overrideAngle = note.OverrideAngle,
                    newAngle = note.NewAngle
                };
                
                notes.Add(timelineNote);
            }
        }

        notes.Clear();

        undoQueue.Clear();
        redoQueue.Clear();
        
        AddNotes(song.rightDiscNotes, NoteSide.Right);
        AddNotes(song.leftDiscNotes, NoteSide.Left);

        // Sorts and connects hold notes, which arrive unpaired from the song.
        PostProcessHoldNotes();
    }

    // Use to connect hold notes when loading a song or using Ctrl+V
    public void PostProcessHoldNotes()
    {
        // Sorting first lets FirstOrDefault below find the earliest matching end.
        notes = notes.OrderBy(note => note.time).ToList();
        
        var starts = notes.Where(note => note.type == NoteType.HoldStart).ToArray();
        var other = notes.Where(note => note.type != NoteType.HoldStart).ToArray();

        foreach (var start in starts)
        {
            // Each hold start pairs with the first later same-side note that is not a hold start,
            // whatever that note's type.
            var end = other.FirstOrDefault(end => start.side == end.side && end.time > start.time);

            // A start with no later partner is downgraded to a normal note.
            if (end == null)
            {
                start.type = NoteType.Normal;
                continue;
            }

            ConnectHoldNotes(start, end);
        }
    }

    private void ConnectHoldNotes(TimelineNote note1, TimelineNote note2)
    {
        note1.holdConnectedNote = note2;
        note2.holdConnectedNote = note1;
    }

    private void DisconnectHoldNotes(TimelineNote note1, TimelineNote note2)
    {
        note1.holdConnectedNote = null;
        note2.holdConnectedNote = null;
    }

    /// <summary>
    /// Rebuilds the event list from the song and clears the undo history.
    /// </summary>
    public void LoadEvents(Song song)
    {
        songEvents.Clear();

        undoQueue.Clear();
        redoQueue.Clear();

        foreach (var songEvent in song.songEvents)
        {
            songEvents.Add(new SongEvent
            {
                time = songEvent.time,
                colorChange = songEvent.colorChange,
                colorChangeEvent = songEvent.colorChangeEvent,
                particles = songEvent.particles,
                particlesEvent = songEvent.particlesEvent,
                specialSection = songEvent.specialSection
            });
        }
    }

    /// <summary>
    /// Takes seconds and stores milliseconds.
    /// </summary>
    public TimelineNote AddNoteAtSecond(float time, NoteType type, NoteSide side)
    {
        var note = new TimelineNote(time * 1000f, type, side);
        notes.Add(note);
        return note;
    }

    /// <summary>
    /// Takes milliseconds as they are.
    /// </summary>
    public TimelineNote AddNoteAtMs(float time, NoteType type, NoteSide side)
    {
        var note = new TimelineNote(time, type, side);
        notes.Add(note);

        return note;
    }

    /// <summary>
    /// Adds to barWidth, clamped to minMaxZoom, after fixing the upper bound at 51.
    /// </summary>
    public void AddZoom(float value)
    {
        minMaxZoom.y = 51f;
        barWidth += value;
        barWidth = Mathf.Clamp(barWidth, minMaxZoom.x, minMaxZoom.y);
    }

    public void PressUndo(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;

        if (EditorFunctionButtons.CtrlPressed)
            Undo();
    }

    public void PressRedo(InputAction.CallbackContext ctx)
    {
        if (modeManager.currentEditorMode != SongEditorModeManager.EditorMode.Main) return;
        if (!ctx.started) return;

        if (EditorFunctionButtons.CtrlPressed)
            Redo();
    }

    /// <summary>
    /// Pushes a deep-cloned snapshot of notes and events. Redo is cleared by default, so a new edit
    /// discards the redo path.
    /// </summary>
    public void CreateUndoState(bool clearRedo = true)
    {
        var notes = this.notes.Select(note => note.Clone()).ToList();
        var events = songEvents.Select(songEvent => songEvent.Clone()).ToList();
        undoQueue.AddToFront(new TimelineState(notes, events));

        // Keeps at most 1000 snapshots, dropping the oldest.
        if (undoQueue.Count > 1000)
        {
            undoQueue.RemoveFromBack();
        }

        if (clearRedo) redoQueue.Clear();
    }
    
    /// <summary>
    /// Pushes a snapshot taken earlier, as used for drags via preparedUndoState.
    /// </summary>
    private void CreateUndoState(TimelineState state, bool clear = true)
    {
        undoQueue.AddToFront(state);

        if (undoQueue.Count > 1000)
        {
            undoQueue.RemoveFromBack();
        }
        
        if (clear) redoQueue.Clear();
    }

    /// <summary>
    /// Saves the current state for redo, then makes the snapshot's lists the live lists and clears
    /// all selections.
    /// </summary>
    public void Undo()
    {
        if (undoQueue.Count > 0)
        {
            TimelineState state = undoQueue.RemoveFromFront();

            // Cloned so that later edits do not change the redo entry.
            var notes = this.notes.Select(note => note.Clone()).ToList();
            var events = songEvents.Select(songEvent => songEvent.Clone()).ToList();
            AddRedoState(new TimelineState(notes, events));

            // The snapshot's lists become live without copying, and PostProcessHoldNotes then
            // rebuilds the hold links among them.
            this.notes = state.notes;
            songEvents = state.events;

            DeselectEverything();

            PostProcessHoldNotes();
        }
    }

    private void AddRedoState(TimelineState newRedoState)
    {
        redoQueue.AddToFront(newRedoState);
    }

    /// <summary>
    /// Pushes the current state onto undo without clearing redo, so several redos can follow each
    /// other.
    /// </summary>
    public void Redo()
    {
        if (redoQueue.Count > 0)
        {
            var state = redoQueue.RemoveFromFront();

            CreateUndoState(false);

            notes = state.notes;
            songEvents = state.events;

            DeselectEverything();

            PostProcessHoldNotes();
        }
    }

    /// <summary>
    /// Events are kept; only notes are cleared.
    /// </summary>
    public void ClearAllNotes()
    {
        CreateUndoState();
        notes.Clear();
    }

    /// <summary>
    /// A pair of note and event lists. Snapshots fill it with clones, and Undo and Redo make its
    /// lists live.
    /// </summary>
    private struct TimelineState
    {
        public List<TimelineNote> notes;
        public List<SongEvent> events;

        public TimelineState(List<TimelineNote> notes, List<SongEvent> events)
        {
            this.notes = notes;
            this.events = events;
        }
    }

    /// <summary>
    /// Static, so zoom and divisor outlive a disable and are shared by every instance.
    /// </summary>
    private static (float, int)? savedTimelineProperties = null;
}
