/*
 * Judges the timing of a player's presses and releases against one disc's notes and reports each
 * result. Start takes the right or left disc's notes from the current song, sorts them by time
 * into notesToClick, and builds judgementWindows, a list of timing bounds from narrowest to
 * widest. Input callbacks measure how far the current audio time is from the head note and pick a
 * judgement from those bounds. LateUpdate checks the head note every frame and marks it missed
 * once it is too late. Each judgement shows tweened status text, raises OnNoteClick, and dequeues
 * exactly one note through a status method. notesToClick, judgementWindows and isHolding are
 * shared by all of these, and Start must have filled them before the first LateUpdate or input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentedPixel;
using Lean.Pool;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UnityTemplateProjects
{
/// <summary>
/// Which disc's notes an instance reads is set by discController.rightDisc when Start runs. All
/// note consumption goes through the status-display methods, so the queue only shrinks when a
/// judgement is shown.
/// </summary>
public class NoteClicker : MonoBehaviour
{
    /// <summary>
    /// Only its rightDisc flag is read, to choose between the song's rightDiscNotes and
    /// leftDiscNotes.
    /// </summary>
    [SerializeField] private DiscController discController;
    /// <summary>
    /// Supplies the song (notes and difficulty settings), the current audio time that every offset
    /// is measured from, and preStartTime for the angle calculations.
    /// </summary>
    [SerializeField] private TimeManager songTimeManager;
    /// <summary>
    /// Only its dir value is read, copied into rotationDirection in Awake and in the
    /// UpdateRotationDirection methods.
    /// </summary>
    [SerializeField] private RotationManager rotationManager;
    /// <summary>
    /// Shows the judgement text; each status method resets its scale and color and then tweens
    /// both.
    /// </summary>
    [SerializeField] [Space] private TMPro.TextMeshPro statusText;
    /// <summary>
    /// Ease curve for the scale tween that shrinks the text from its enlarged size back to
    /// statusTextBaseScale.
    /// </summary>
    [SerializeField] private LeanTweenType statusTextEaseType;
    /// <summary>
    /// Duration in seconds of that scale-back tween.
    /// </summary>
    [SerializeField] private float statusTextEaseTime = 0.25f;
    /// <summary>
    /// Seconds to wait after a judgement before the text starts fading to clear.
    /// </summary>
    [SerializeField] private float statusTextDisappearDelay;
    /// <summary>
    /// Wraps the fade tween; its time field is used as the fade duration.
    /// </summary>
    [SerializeField] private AutoTween statusTextDisappearTween;
    /// <summary>
    /// Multiplier applied to the base scale at the moment a judgement is shown; with a base of
    /// (1,1,1) and the default 2 the text jumps to (2,2,2) and then eases back to (1,1,1).
    /// </summary>
    public float statusTextStartScale = 2f;
    /// <summary>
    /// Pooled effect spawned at this transform's position plus missOffset on every miss, then
    /// despawned after a fixed delay.
    /// </summary>
    [SerializeField][Space] private ScaleTween missPrefab;
    /// <summary>
    /// Pooled effect spawned as a child of the cursor on every miss, so it moves with the cursor
    /// until despawned.
    /// </summary>
    [SerializeField] private GameObject scaledMissPrefab;
    /// <summary>
    /// Distance along the cursor's up axis where the scaled miss effect appears; GetMissPosition
    /// also adds it to the radius.
    /// </summary>
    [SerializeField] private float scaledMissOffset = 0.5f;
    [SerializeField] private Vector2 missOffset;
    /// <summary>
    /// Played on a miss only when the combo read at that moment passes the threshold in the status
    /// method that handles the miss.
    /// </summary>
    [SerializeField] private AudioClip missSfx;

    /// <summary>
    /// Parent of the scaled miss effect; its local y position is used as the base radius in
    /// GetMissPosition.
    /// </summary>
    public Transform cursor;
    
    /// <summary>
    /// Captured in Start before any tween runs, so every scale tween returns the text to its
    /// scene-authored size.
    /// </summary>
    private Vector3 statusTextBaseScale;
    /// <summary>
    /// Sorted ascending by timeInSec; the head is always the note that the next press, release or
    /// miss check is measured against.
    /// </summary>
    public Queue<Note> notesToClick;

    /// <summary>
    /// Each entry is (bound in ms, action that shows the status and dequeues, judgement reported).
    /// Lookups use First to find the tightest bound that covers an absolute offset, so entries must
    /// stay ordered from narrowest to widest; Last gives the widest entry, used to credit a note
    /// that is still held.
    /// </summary>
    private List<(float, Action, Judgement)> judgementWindows;

    /// <summary>
    /// Static, so listeners receive results from every instance; the sender argument tells them
    /// which disc it came from. The double is the offset in ms, negative when early and positive
    /// when late.
    /// </summary>
    public static event Action<NoteClicker, Judgement, double> OnNoteClick;
    /// <summary>
    /// Raised with the dequeued note, only for judgements shown with the miss flag set.
    /// </summary>
    public event Action<Note> OnNoteMiss;
    /// <summary>
    /// Raised once for each note removed from notesToClick, before the miss handling in the status
    /// methods runs.
    /// </summary>
    public event Action OnNoteDequeued;

    /// <summary>
    /// LeanTween id of the running scale tween, kept so a new judgement can cancel it before
    /// starting its own.
    /// </summary>
    private int statusTextScaleTweenId;
    /// <summary>
    /// The input handlers set it to true on press and false on release; JudgeMissedNote reads it to
    /// credit a HoldEnd that is still held when its time passes.
    /// </summary>
    private bool isHolding;
    /// <summary>
    /// Head of the queue as Start left it; the GetNoteAngle methods measure every angle from this
    /// note's time. It keeps its default value when the queue starts empty.
    /// </summary>
    private Note firstNote;

    /// <summary>
    /// Starts at -1 and is replaced by rotationManager.dir in Awake.
    /// </summary>
    private float rotationDirection = -1;

    /// <summary>
    /// Widens the release band for hold ends. If ok were 100 ms at scale 1, a release is accepted
    /// anywhere in (-160, 160] ms instead of (-100, 100].
    /// </summary>
    const float HoldWindowScale = 1.6f;
    
    /// <summary>
    /// Runs before any Start, so rotationDirection already holds the manager's value when angles
    /// are first computed.
    /// </summary>
    private void Awake()
    {
        rotationDirection = this.rotationManager.dir;
    }

    /// <summary>
    /// Builds the note queue and the timing windows once, before the first frame this component
    /// updates.
    /// </summary>
    private void Start()
    {
        // OrderBy puts the earliest note at the head; because it is a stable sort, notes with
        // equal times keep their order from the song list.
        IEnumerable<Note> queue = (this.discController.rightDisc
            ? songTimeManager.song.rightDiscNotes
            : songTimeManager.song.leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        // With NoHold on, HoldEnd notes are removed, so a hold needs only its press and no release
        // is ever judged.
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        // Guards Peek, which would throw on an empty queue; with no notes firstNote keeps its
        // default value.
        if (this.notesToClick.Count >= 1)
            this.firstNote = this.notesToClick.Peek();
        // Window bounds are fixed here from the timings and game speed at this moment; changing
        // modifiers later moves the outer bands checked in JudgeClick but not these bounds.
        this.BuildJudgementWindows();

        // Read before any status tween has run, so it is the unscaled size.
        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "";
    }

    /// <summary>
    /// Runs every frame after Update, so presses handled in Update are judged before the miss check
    /// sees the same head note. At most one note can be dequeued per frame here, so several overdue
    /// notes are cleared over consecutive frames.
    /// </summary>
    private void LateUpdate()
    {
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            if (this.notesToClick.Count > 1)
            {
                // The second queued note is passed so the head can be dropped as soon as the next
                // note's time has been reached, even when the head's own late window has not
                // ended.
                this.JudgeMissedNote(note, this.notesToClick.ElementAt(1));
                return;
            }

            // Only one note is left, so the head can only be missed by its own late window.
            this.JudgeMissedNote(note, null);
        }
    }

    /// <summary>
    /// Overload taking plain flags, for callers that are not InputAction callbacks; like the
    /// context overloads, it ends in ProcessInputA.
    /// </summary>
    public void OnInputA(bool started, bool canceled)
    {
        this.ProcessInputA(started, canceled);
    }

    /// <summary>
    /// context.started is true in the press phase and context.canceled in the release phase. In the
    /// performed phase both are false, so ProcessInputB only sets isHolding to true and judges
    /// nothing.
    /// </summary>
    public void OnInputB(InputAction.CallbackContext context)
    {
        this.ProcessInputB(context.started, context.canceled);
    }

    public void OnInputB2(InputAction.CallbackContext context)
    {
        this.ProcessInputB(context.started, context.canceled);
    }

    public void OnInputA2(bool started, bool canceled)
    {
        this.ProcessInputA(started, canceled);
    }

    /// <summary>
    /// Context overload of OnInputA; it routes to the same ProcessInputA as the flag overload, so
    /// both input paths judge identically.
    /// </summary>
    public void OnInputA(InputAction.CallbackContext context)
    {
        this.ProcessInputA(context.started, context.canceled);
    }

    public void OnInputA2(InputAction.CallbackContext context)
    {
        this.ProcessInputA(context.started, context.canceled);
    }

    /// <summary>
    /// Routes to ProcessInputC, which judges presses like ProcessInput but releases through
    /// JudgeReleaseB.
    /// </summary>
    public void OnInputC(bool started, bool canceled)
    {
        this.ProcessInputC(started, canceled);
    }

    public void OnInputC(InputAction.CallbackContext context)
    {
        this.ProcessInputC(context.started, context.canceled);
    }

    public void OnInputC2(InputAction.CallbackContext context)
    {
        this.ProcessInputC(context.started, context.canceled);
    }

    /// <summary>
    /// Routes to ProcessInputK, whose logic matches ProcessInput.
    /// </summary>
    public void OnInputK(bool started, bool canceled)
    {
        this.ProcessInputK(started, canceled);
    }

    public void OnInputK(InputAction.CallbackContext context)
    {
        this.ProcessInputK(context.started, context.canceled);
    }

    /// <summary>
    /// Routes to ProcessInputD, which uses JudgeClickE and JudgeReleaseC.
    /// </summary>
    public void OnInputD(InputAction.CallbackContext context)
    {
        this.ProcessInputD(context.started, context.canceled);
    }

    /// <summary>
    /// Routes to ProcessInputJ, which judges presses through JudgeClickD.
    /// </summary>
    public void OnInputJ(bool started, bool canceled)
    {
        this.ProcessInputJ(started, canceled);
    }

    /// <summary>
    /// Main context handler; routes to ProcessInput, which uses JudgeClick and JudgeRelease.
    /// </summary>
    public void OnInput(InputAction.CallbackContext context)
    {
        this.ProcessInput(context.started, context.canceled);
    }

    public void OnInput2(InputAction.CallbackContext context)
    {
        this.ProcessInput(context.started, context.canceled);
    }

    public void OnInput(bool started, bool canceled)
    {
        this.ProcessInput(started, canceled);
    }

    /// <summary>
    /// Re-reads the manager's direction so angles computed afterwards follow a changed rotation; it
    /// has no effect on timing judgements. The lettered variants below do the same.
    /// </summary>
    private void UpdateRotationDirection()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionB()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionC()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionD()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionE()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionF()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionG()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionH()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    private void UpdateRotationDirectionI()
    {
        this.rotationDirection = this.rotationManager.dir;
    }

    /// <summary>
    /// Builds three windows from perfect, great and ok, each scaled by the current game speed. The
    /// first two entries both report Judgement.Good and show different texts than
    /// BuildJudgementWindows.
    /// </summary>
    private void BuildJudgementWindowsA()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
            { (TimingsB().perfect * this.GetTimingScaleF(), this.ShowKeyQ, Judgement.Good),
                (TimingsA().great * this.GetTimingScaleD(), this.ShowGreat, Judgement.Good),
                (TimingsA().ok * this.GetTimingScaleB(), this.ShowVerticalMovement, Judgement.Ok) };
    }

    /// <summary>
    /// Rebuilds the queue the same way Start does, reading the song through GetSongA, then installs
    /// the windows from BuildJudgementWindowsB and sets the status text to "Miss".
    /// </summary>
    private void ResetNotesA()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
            ? this.GetSongA().rightDiscNotes
            : this.GetSongA().leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 1)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindowsB();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "Miss";
    }

    /// <summary>
    /// Rebuilds the queue from songTimeManager's song, then installs the standard windows and sets
    /// the text to "Miss".
    /// </summary>
    private void ResetNotesB()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
            ? songTimeManager.song.rightDiscNotes
            : songTimeManager.song.leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 0)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindows();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "Miss";
    }

    /// <summary>
    /// Rebuilds the queue, installs BuildJudgementWindowsA's windows and sets the text to "Left".
    /// </summary>
    private void ResetNotesD()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
                ? songTimeManager.song.rightDiscNotes
                : songTimeManager.song.leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 0)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindowsA();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "Left";
    }

    /// <summary>
    /// Goes through ShowStatusA, so showing this text also dequeues the head note and raises
    /// OnNoteDequeued; the queue must not be empty.
    /// </summary>
    private void ShowDrowsyInfo()
    {
        this.ShowStatusA("<b>Drowsy</b>\nGame speed = 0.75x. \n \n Score Multiplier : {0}x", false);
    }

    /// <summary>
    /// Rebuilds the queue, installs BuildJudgementWindowsA's windows and puts the Easy description
    /// into the status text without starting any tween.
    /// </summary>
    private void ResetNotesE()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
                ? songTimeManager.song.rightDiscNotes
                : songTimeManager.song.leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 1)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindowsA();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text =
            "<b>Easy</b>\nMore lenient timing windows and higher note appear time. \n \n Score Multiplier : {0}x";
    }

    /// <summary>
    /// Rebuilds the queue, installs BuildJudgementWindowsG's windows and sets the text to "SS".
    /// </summary>
    private void ResetNotesC()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
                ? songTimeManager.song.rightDiscNotes
                : songTimeManager.song.leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 1)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindowsG();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "SS";
    }

    /// <summary>
    /// Reads right-disc notes through GetSongD and left-disc notes through GetSongA; both return
    /// the same song. It then installs BuildJudgementWindowsH's windows.
    /// </summary>
    private void ResetNotesF()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
                ? this.GetSongD().rightDiscNotes
                : this.GetSongA().leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 0)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindowsH();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "F";
    }

    /// <summary>
    /// Rebuilds the queue, installs BuildJudgementWindowsG's windows and puts the format string
    /// itself into the text, unformatted.
    /// </summary>
    private void ResetNotesG()
    {
        IEnumerable<Note> queue = (this.discController.rightDisc
                ? songTimeManager.song.rightDiscNotes
                : songTimeManager.song.leftDiscNotes).OrderBy(note => note.timeInSec);

        this.notesToClick = new Queue<Note>(queue);
        if (GameModifiers.NoHold)
        {
            this.notesToClick =
                new Queue<Note>(this.notesToClick.Where(note => note.type != NoteType.HoldEnd).ToQueue<Note>());
        }
        if (this.notesToClick.Count >= 0)
            this.firstNote = this.notesToClick.Peek();
        this.BuildJudgementWindowsG();

        this.statusTextBaseScale = this.statusText.transform.localScale;
        this.statusText.text = "{0:#00.00}%";
    }

    /// <summary>
    /// Three windows like BuildJudgementWindows, with the perfect entry showing the key text, the
    /// great entry reporting Good and the ok entry showing "Down" as a miss.
    /// </summary>
    private void BuildJudgementWindowsC()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
            { (TimingsC().perfect * this.GetTimingScale(), this.ShowKeyQ, Judgement.Perfect),
                (TimingsA().great * this.GetTimingScaleF(), this.ShowGreat, Judgement.Good),
                (TimingsF().ok * this.GetTimingScaleB(), this.ShowDownMiss, Judgement.Ok) };
    }

    /// <summary>
    /// Polls the head note like LateUpdate, but routes to the F variant when there is a next note
    /// and to the B variant otherwise.
    /// </summary>
    private void PollMissesA()
    {
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            if (this.notesToClick.Count > 0)
            {
                this.JudgeMissedNoteF(note, this.notesToClick.ElementAt(1));
                return;
            }

            this.JudgeMissedNoteB(note, null);
        }
    }

    /// <summary>
    /// Same shape as LateUpdate, using JudgeMissedNoteB when a second note exists and
    /// JudgeMissedNoteE for the last note.
    /// </summary>
    private void PollMissesB()
    {
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            if (this.notesToClick.Count > 1)
            {
                this.JudgeMissedNoteB(note, this.notesToClick.ElementAt(1));
                return;
            }

            this.JudgeMissedNoteE(note, null);
        }
    }

    /// <summary>
    /// Polls like PollMissesA but ends in JudgeMissedNoteD when no next note is passed.
    /// </summary>
    private void PollMissesC()
    {
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            if (this.notesToClick.Count > 0)
            {
                this.JudgeMissedNoteF(note, this.notesToClick.ElementAt(1));
                return;
            }

            this.JudgeMissedNoteD(note, null);
        }
    }

    /// <summary>
    /// Only acts when at least two notes are queued, then judges the head through JudgeMissedNoteF.
    /// </summary>
    private void PollMissesD()
    {
        if (this.notesToClick.Count > 1)
        {
            Note note = this.notesToClick.Peek();
            if (this.notesToClick.Count > 0)
            {
                this.JudgeMissedNoteF(note, this.notesToClick.ElementAt(1));
                return;
            }

            this.JudgeMissedNote(note, null);
        }
    }

    /// <summary>
    /// Passes ElementAt(0), the head itself, as the next note to JudgeMissedNoteC, and uses
    /// JudgeMissedNoteF for the last note.
    /// </summary>
    private void PollMissesE()
    {
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            if (this.notesToClick.Count > 1)
            {
                this.JudgeMissedNoteC(note, this.notesToClick.ElementAt(0));
                return;
            }

            this.JudgeMissedNoteF(note, null);
        }
    }

    /// <summary>
    /// Shows a judgement and consumes the head note. The visual reset comes first, so a new
    /// judgement always restarts from the enlarged scale and full white even if the previous fade
    /// is still running. Misses also spawn two pooled effects that are despawned after 3 seconds.
    /// </summary>
    private void ShowStatusA(string text, bool isMiss)
    {
        this.statusText.text = text;
        // With a base of (1,1,1) and a start scale of 2, the text jumps to (2,2,2) before easing
        // back.
        this.statusText.transform.localScale = this.statusTextBaseScale * statusTextStartScale;
        // Stops the previous scale tween so two tweens are not driving the same transform at once.
        LeanTween.cancel(this.statusTextScaleTweenId);
        // The new tween's uniqueId is stored so the next judgement can cancel it.
        this.statusTextScaleTweenId = this.statusText.transform.LeanScale(this.statusTextBaseScale, this.statusTextEaseTime)
            .setEase(this.statusTextEaseType).uniqueId;
        // Restores full opacity before the fade tween runs, since the previous fade may have left
        // the text clear.
        this.statusText.color = Color.white;
        this.statusTextDisappearTween
            .Play(this.statusText.LeanColor(Color.clear, this.statusTextDisappearTween.time))
            .setDelay(this.statusTextDisappearDelay);
        // The queue must be non-empty here; Queue.Dequeue throws InvalidOperationException
        // otherwise.
        Note note = this.DequeueNote();
        // Read after OnNoteDequeued has run, so listeners of that event can already have changed
        // the combo.
        int combo = ScoreManager.combo;
        if (isMiss)
        {
            this.OnNoteMiss?.Invoke(note);
            // Parented to this transform but placed at a world position offset by missOffset.
            ScaleTween scaleTween = LeanPool.Spawn(this.missPrefab, this.transform.position + (Vector3)this.missOffset, Quaternion.identity, this.transform);
            scaleTween.Scale(true, true, null, null);
            LeanPool.Despawn(scaleTween.gameObject, 3f);
            // Parented to the cursor so it follows the cursor's rotation; its position is offset
            // along the cursor's up axis.
            GameObject gameObject = LeanPool.Spawn(this.scaledMissPrefab, this.cursor.transform.position + this.cursor.transform.up * this.scaledMissOffset, Quaternion.identity, this.cursor);
            gameObject.GetComponentInChildren<ScaleTween>().Scale(false, false, null, null);
            LeanPool.Despawn(gameObject, 3f);
            if (combo >= 72)
            {
                AudioManager.Play(this.missSfx, 1f, 1.25f);
            }
        }
    }

    /// <summary>
    /// Shows "Down" as a miss through ShowStatusB, so it dequeues a note and raises OnNoteMiss.
    /// </summary>
    private void ShowDownMiss()
    {
        this.ShowStatusB("Down", true);
    }
    
    /// <summary>
    /// Same display and dequeue sequence as ShowStatusA; used by JudgeClick, JudgeRelease and
    /// JudgeMissedNote. Miss effects here despawn after 1 second, and the combo threshold for the
    /// sound is lower.
    /// </summary>
    private void ShowStatus(string text, bool isMiss)
    {
        this.statusText.text = text;
        this.statusText.transform.localScale = this.statusTextBaseScale * statusTextStartScale;
        LeanTween.cancel(this.statusTextScaleTweenId);
        this.statusTextScaleTweenId = this.statusText.transform.LeanScale(this.statusTextBaseScale, this.statusTextEaseTime)
            .setEase(this.statusTextEaseType).uniqueId;
        this.statusText.color = Color.white;
        this.statusTextDisappearTween
            .Play(this.statusText.LeanColor(Color.clear, this.statusTextDisappearTween.time))
            .setDelay(this.statusTextDisappearDelay);
        Note note = this.DequeueNoteB();
        int combo = ScoreManager.combo;
        if (isMiss)
        {
            this.OnNoteMiss?.Invoke(note);
            ScaleTween scaleTween = LeanPool.Spawn(this.missPrefab, this.transform.position + (Vector3)this.missOffset, Quaternion.identity, this.transform);
            scaleTween.Scale(true, true, null, null);
            LeanPool.Despawn(scaleTween.gameObject, 1f);
            GameObject gameObject = LeanPool.Spawn(this.scaledMissPrefab, this.cursor.transform.position + this.cursor.transform.up * this.scaledMissOffset, Quaternion.identity, this.cursor);
            gameObject.GetComponentInChildren<ScaleTween>().Scale(false, false, null, null);
            LeanPool.Despawn(gameObject, 1f);
            if (combo >= -98)
            {
                AudioManager.Play(this.missSfx, 1f, 1.25f);
            }
        }
    }

    /// <summary>
    /// The only place the main path removes notes. The event is copied to a local before the null
    /// check so a handler unsubscribing between the check and the call cannot cause a null
    /// invocation.
    /// </summary>
    private Note DequeueNote()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }
        return result;
    }

    /// <summary>
    /// Same as DequeueNote; the lettered variants below behave identically.
    /// </summary>
    private Note DequeueNoteD()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }
        return result;
    }

    private Note DequeueNoteE()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }
        return result;
    }

    private Note DequeueNoteF()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }
        return result;
    }

    private Note DequeueNoteC()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }
        return result;
    }

    private Note DequeueNoteG()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }
        return result;
    }

    private Note DequeueNoteB()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }

        return result;
    }

    private Note DequeueNoteH()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }

        return result;
    }

    private Note DequeueNoteI()
    {
        Note result = this.notesToClick.Dequeue();
        Action noteDequeued = this.OnNoteDequeued;
        if (noteDequeued != null)
        {
            noteDequeued();
        }

        return result;
    }

    /// <summary>
    /// Every song accessor reads songTimeManager.song at call time, so all of them see a song
    /// swapped after Start.
    /// </summary>
    private Song GetSongA() => this.songTimeManager.song;

    private Song CurrentSong => this.songTimeManager.song;

    private Song GetSongB() => this.songTimeManager.song;

    private Song GetSongC() => this.songTimeManager.song;

    private Song GetSongD() => this.songTimeManager.song;

    /// <summary>
    /// Read each time it is used, so the rotation speed always comes from the song current at the
    /// moment of the call.
    /// </summary>
    private DifficultySettings Difficulty => CurrentSong.difficultySettings;

    private DifficultySettings GetDifficultyA() => CurrentSong.difficultySettings;

    private DifficultySettings GetDifficultyB() => GetSongB().difficultySettings;

    private DifficultySettings GetDifficultyC() => GetSongA().difficultySettings;

    private DifficultySettings GetDifficultyD() => GetSongD().difficultySettings;

    private DifficultySettings GetDifficultyE() => GetSongD().difficultySettings;

    /// <summary>
    /// Same sequence as ShowStatus, but the miss effects are despawned after 3 seconds.
    /// </summary>
    private void ShowStatusB(string text, bool isMiss)
    {
        this.statusText.text = text;
        this.statusText.transform.localScale = this.statusTextBaseScale * statusTextStartScale;
        LeanTween.cancel(this.statusTextScaleTweenId);
        this.statusTextScaleTweenId = this.statusText.transform.LeanScale(this.statusTextBaseScale, this.statusTextEaseTime)
            .setEase(this.statusTextEaseType).uniqueId;
        this.statusText.color = Color.white;
        this.statusTextDisappearTween
            .Play(this.statusText.LeanColor(Color.clear, this.statusTextDisappearTween.time))
            .setDelay(this.statusTextDisappearDelay);

        Note note = this.DequeueNoteB();

        int combo = ScoreManager.combo;

        if (isMiss)
        {
            this.OnNoteMiss?.Invoke(note);
            ScaleTween scaleTween = LeanPool.Spawn(this.missPrefab, this.transform.position + (Vector3)this.missOffset, Quaternion.identity, this.transform);
            scaleTween.Scale(true, true, null, null);
            LeanPool.Despawn(scaleTween.gameObject, 3f);
            GameObject gameObject = LeanPool.Spawn(this.scaledMissPrefab, this.cursor.transform.position + this.cursor.transform.up * this.scaledMissOffset, Quaternion.identity, this.cursor);
            gameObject.GetComponentInChildren<ScaleTween>().Scale(false, false, null, null);
            LeanPool.Despawn(gameObject, 3f);
            if (combo >= -98)
            {
                AudioManager.Play(this.missSfx, 1f, 1.25f);
            }
        }
    }

    /// <summary>
    /// Handles presses only in two bands around the head note. With scale 1, miss 200 and ok 150
    /// (example values), an offset of -0.17 s becomes -170 ms and lands in the early-miss band,
    /// while -0.04 s becomes -40 ms and picks the first window whose bound is at least 40. Offsets
    /// before both bands return false without touching the queue, so very early presses are
    /// ignored; presses later than ok are also ignored because LateUpdate dequeues those notes as
    /// misses.
    /// </summary>
    public bool JudgeClick(double clickOffset)
    {
        // Offsets arrive in seconds; the timing values are in milliseconds.
        double clickOffsetMs = clickOffset * 1000d;
        // The early-miss band is (-miss, -ok] ms, both scaled by game speed.
        if (clickOffsetMs > -Timings.miss * this.GetTimingScale() && clickOffsetMs <= -Timings.ok * this.GetTimingScale())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
            return true;
        }
        // The hit band is symmetric, (-ok, ok] ms.
        if (clickOffsetMs > -Timings.ok * this.GetTimingScale() && clickOffsetMs <= Timings.ok * this.GetTimingScale())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(clickOffsetMs));
            // Shows the status text and dequeues the note; OnNoteClick is raised after the queue
            // has advanced.
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, clickOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Two-band press test with a different seconds factor and an early band that reports Ok
    /// without the miss flag. It returns false after a window match and true when neither band
    /// applies.
    /// </summary>
    public bool JudgeClickB(double clickOffset)
    {
        double clickOffsetMs = clickOffset * 1212d;
        if (clickOffsetMs > -TimingsC().miss * this.GetTimingScaleB() && clickOffsetMs <= -TimingsD().ok * this.GetTimingScaleD())
        {
            this.ShowStatusB("Dpad", false);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Ok, clickOffsetMs);
            return true;
        }
        if (clickOffsetMs > -TimingsB().ok * this.GetTimingScale() && clickOffsetMs <= TimingsC().ok * this.GetTimingScaleF())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(clickOffsetMs));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, clickOffsetMs);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Every timing and scale accessor returns the same values, so this gives the same results as
    /// JudgeClick.
    /// </summary>
    public bool JudgeClickC(double clickOffset)
    {
        double clickOffsetMs = clickOffset * 1000d;
        if (clickOffsetMs > -Timings.miss * this.GetTimingScaleB() && clickOffsetMs <= -TimingsF().ok * this.GetTimingScaleF())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
            return true;
        }
        if (clickOffsetMs > -TimingsE().ok * this.GetTimingScaleC() && clickOffsetMs <= TimingsC().ok * this.GetTimingScaleC())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(clickOffsetMs));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, clickOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Also equivalent to JudgeClick: the early-miss and hit bands come out identical through the
    /// lettered accessors.
    /// </summary>
    public bool JudgeClickD(double clickOffset)
    {
        double clickOffsetMs = clickOffset * 1000d;
        if (clickOffsetMs > -TimingsE().miss * this.GetTimingScaleE() && clickOffsetMs <= -TimingsA().ok * this.GetTimingScaleE())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
            return true;
        }
        if (clickOffsetMs > -TimingsD().ok * this.GetTimingScale() && clickOffsetMs <= TimingsB().ok * this.GetTimingScaleE())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(clickOffsetMs));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, clickOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Judges releasing the key on a HoldEnd head. Any release at or before -ok x 1.6 misses, with
    /// no lower limit, so letting go far too early always misses. Inside the widened band the
    /// offset is multiplied by 0.625, which is 1/1.6, so the normal windows apply: with ok 100, a
    /// release 120 ms late passes 120 &lt;= 160 and is looked up as 75 ms. Later releases return
    /// false and are left to LateUpdate.
    /// </summary>
    public bool JudgeRelease(double releaseOffset)
    {
        double releaseOffsetMs = releaseOffset * 1000d;
        // Anything this early counts as a miss, however far before the note it is.
        if (releaseOffsetMs <= -Timings.ok * NoteClicker.HoldWindowScale * this.GetTimingScale())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, releaseOffsetMs);
            return true;
        }
        if (releaseOffsetMs > -Timings.ok * NoteClicker.HoldWindowScale * this.GetTimingScale() && releaseOffsetMs <= Timings.ok * NoteClicker.HoldWindowScale * this.GetTimingScale())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(releaseOffsetMs * 0.625));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, releaseOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same bounds as JudgeRelease, because all the accessors return the same timings and scale.
    /// </summary>
    public bool JudgeReleaseB(double releaseOffset)
    {
        double releaseOffsetMs = releaseOffset * 1000d;
        if (releaseOffsetMs <= -TimingsA().ok * NoteClicker.HoldWindowScale * this.GetTimingScaleD())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, releaseOffsetMs);
            return true;
        }
        if (releaseOffsetMs > -TimingsB().ok * NoteClicker.HoldWindowScale * this.GetTimingScale() && releaseOffsetMs <= TimingsE().ok * NoteClicker.HoldWindowScale * this.GetTimingScaleD())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(releaseOffsetMs * 0.625));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, releaseOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equivalent to JudgeRelease through the lettered accessors.
    /// </summary>
    public bool JudgeReleaseC(double releaseOffset)
    {
        double releaseOffsetMs = releaseOffset * 1000d;
        if (releaseOffsetMs <= -Timings.ok * NoteClicker.HoldWindowScale * this.GetTimingScaleF())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, releaseOffsetMs);
            return true;
        }
        if (releaseOffsetMs > -TimingsC().ok * NoteClicker.HoldWindowScale * this.GetTimingScaleB() && releaseOffsetMs <= Timings.ok * NoteClicker.HoldWindowScale * this.GetTimingScaleB())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(releaseOffsetMs * 0.625));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, releaseOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equivalent to JudgeRelease; ProcessInputA sends its releases here.
    /// </summary>
    public bool JudgeReleaseD(double releaseOffset)
    {
        double releaseOffsetMs = releaseOffset * 1000d;
        if (releaseOffsetMs <= -TimingsB().ok * NoteClicker.HoldWindowScale * this.GetTimingScaleD())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, releaseOffsetMs);
            return true;
        }
        if (releaseOffsetMs > -TimingsC().ok * NoteClicker.HoldWindowScale * this.GetTimingScale() && releaseOffsetMs <= Timings.ok * NoteClicker.HoldWindowScale * this.GetTimingScaleD())
        {
            (float, Action, Judgement) tuple = this.judgementWindows.First(x => x.Item1 >= Math.Abs(releaseOffsetMs * 0.625));
            tuple.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, tuple.Item3, releaseOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equivalent to JudgeClick through the lettered accessors; used by ProcessInputD and
    /// ProcessInputE.
    /// </summary>
    public bool JudgeClickE(double clickOffset)
    {
        double clickOffsetMs = clickOffset * 1000d;
        if (clickOffsetMs > -TimingsB().miss * GetTimingScaleC() && clickOffsetMs <= -TimingsC().ok * GetTimingScaleD())
        {
            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
            return true;
        }
        if (clickOffsetMs > -TimingsE().ok * GetTimingScaleC() && clickOffsetMs <= TimingsE().ok * this.GetTimingScale())
        {
            var window = this.judgementWindows.First(x => x.Item1 >= Math.Abs(clickOffsetMs));
            window.Item2();
            NoteClicker.OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pattern shared by the ProcessInput handlers: track whether the key is held, measure audio
    /// time minus the head note's time (positive when late), judge a press as a click, and judge a
    /// release only when the head is a HoldEnd. Releases on other note types only clear isHolding,
    /// and judge results are discarded. With an empty queue only isHolding changes.
    /// </summary>
    private void ProcessInputK(bool started, bool canceled)
    {
        // True for a press or performed phase and false only on release; JudgeMissedNote reads
        // this when a HoldEnd's time passes.
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClick(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeRelease(offset);
                }
            }
        }
    }

    /// <summary>
    /// Main handler reached from OnInput and OnInput2.
    /// </summary>
    private void ProcessInput(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClick(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeRelease(offset);
                }
            }
        }
    }
    
    /// <summary>
    /// Same as ProcessInput except that releases go to JudgeReleaseB, which uses the same bounds.
    /// </summary>
    private void ProcessInputC(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClick(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeReleaseB(offset);
                }
            }
        }
    }

    /// <summary>
    /// Presses go through JudgeClickC, which matches JudgeClick, and releases through JudgeRelease.
    /// </summary>
    private void ProcessInputB(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickC(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeRelease(offset);
                }
            }
        }
    }

    /// <summary>
    /// Presses go through JudgeClickE and releases through JudgeReleaseC.
    /// </summary>
    private void ProcessInputD(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickE(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeReleaseC(offset);
                }
            }
        }
    }

    /// <summary>
    /// Judges a release only when the head note's type is Reverse.
    /// </summary>
    private void ProcessInputF(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickC(offset);
            }
            else
            {
                if (note.type == NoteType.Reverse && canceled)
                {
                    this.JudgeRelease(offset);
                }
            }
        }
    }

    /// <summary>
    /// Needs at least two queued notes, uses JudgeClickD, and judges a release only on a HoldStart
    /// head.
    /// </summary>
    private void ProcessInputG(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 1)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickD(offset);
            }
            else
            {
                if (note.type == NoteType.HoldStart && canceled)
                {
                    this.JudgeReleaseD(offset);
                }
            }
        }
    }

    /// <summary>
    /// Uses JudgeClickD and judges a release through JudgeReleaseB only when the head is a Normal
    /// note.
    /// </summary>
    private void ProcessInputH(bool started, bool canceled)
    {
        this.isHolding = canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickD(offset);
            }
            else
            {
                if (note.type == NoteType.Normal && canceled)
                {
                    this.JudgeReleaseB(offset);
                }
            }
        }
    }

    /// <summary>
    /// Needs at least two queued notes, presses through JudgeClickB, and judges a release on a
    /// HoldStart head through JudgeReleaseC.
    /// </summary>
    private void ProcessInputI(bool started, bool canceled)
    {
        this.isHolding = canceled;
        if (this.notesToClick.Count > 1)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickB(offset);
            }
            else
            {
                if (note.type == NoteType.HoldStart && canceled)
                {
                    this.JudgeReleaseC(offset);
                }
            }
        }
    }

    /// <summary>
    /// Each Show helper below passes a fixed text and miss flag to one of the status methods, so
    /// calling any of them dequeues the head note.
    /// </summary>
    private void ShowDpadB()
    {
        this.ShowStatusA("Dpad", false);
    }

    private void ShowMove()
    {
        this.ShowStatusA("move", false);
    }

    private void ShowDown()
    {
        this.ShowStatusB("Down", false);
    }

    /// <summary>
    /// Action for the widest standard window; BuildJudgementWindows reports it as Judgement.Ok.
    /// </summary>
    private void ShowOk()
    {
        this.ShowStatus("Ok", false);
    }

    /// <summary>
    /// Action for the middle standard window, reported as Judgement.Good.
    /// </summary>
    private void ShowGreat()
    {
        this.ShowStatus("Great", false);
    }

    private void ShowVerticalMovement()
    {
        this.ShowStatusA("Vertical Movement", false);
    }

    private void ShowMissText()
    {
        this.ShowStatusB("Miss", false);
    }

    private void ShowKeyQ()
    {
        this.ShowStatusB("<Keyboard>/q", false);
    }

    private void ShowCMiss()
    {
        this.ShowStatus("C", true);
    }

    private void ShowRightMiss()
    {
        this.ShowStatusB("Right", true);
    }

    /// <summary>
    /// Action for the narrowest standard window, reported as Judgement.Perfect.
    /// </summary>
    private void ShowPerfect()
    {
        this.ShowStatus("P e r f e c t", false);
    }

    private void ShowSmallScale()
    {
        this.ShowStatusA("scaleVector2(x=1, y=4)", false);
    }

    private void ShowDpad()
    {
        this.ShowStatusA("Dpad", false);
    }

    private void ShowLargeScale()
    {
        this.ShowStatusB("scaleVector2(x=15, y=15)", false);
    }

    /// <summary>
    /// Goes through ShowStatusB without the miss flag, so it dequeues a note but spawns no miss
    /// effects.
    /// </summary>
    private void ShowAutoInfo()
    {
        this.ShowStatusB("<b>Auto</b>\nWatch an automatic playthrough of the map. \n \n Scores won't submit.",
            false);
    }

    /// <summary>
    /// Three windows whose last two entries show texts through the miss flag; the middle entry
    /// reports Perfect.
    /// </summary>
    private void BuildJudgementWindowsH()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (Timings.perfect * this.GetTimingScaleF(), this.ShowPerfect, Judgement.Perfect),
            (TimingsF().great * this.GetTimingScaleE(), this.ShowMissText, Judgement.Perfect),
            (Timings.ok * this.GetTimingScaleB(), this.ShowRightMiss, Judgement.Ok)
        };
    }

    /// <summary>
    /// All three entries report Judgement.Perfect; the last one shows "C" as a miss.
    /// </summary>
    private void BuildJudgementWindowsB()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (TimingsC().perfect * this.GetTimingScale(), this.ShowPerfect, Judgement.Perfect),
            (TimingsB().great * this.GetTimingScaleE(), this.ShowMissText, Judgement.Perfect),
            (TimingsC().ok * this.GetTimingScaleF(), this.ShowCMiss, Judgement.Perfect)
        };
    }

    /// <summary>
    /// Standard windows, from narrowest to widest. If perfect, great and ok were 50, 100 and 150
    /// and DrowsySpeed were 0.75, the bounds become 37.5, 75 and 112.5; an offset of 60 ms then
    /// picks Great, and 20 ms picks Perfect.
    /// </summary>
    private void BuildJudgementWindows()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (Timings.perfect * this.GetTimingScale(), this.ShowPerfect, Judgement.Perfect),
            (Timings.great * this.GetTimingScale(), this.ShowGreat, Judgement.Good),
            (Timings.ok * this.GetTimingScale(), this.ShowOk, Judgement.Ok)
        };
    }

    /// <summary>
    /// Ordered like the standard windows, with other display actions on the great and ok entries.
    /// </summary>
    private void BuildJudgementWindowsE()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (TimingsC().perfect * this.GetTimingScaleF(), this.ShowPerfect, Judgement.Perfect),
            (TimingsB().great * this.GetTimingScale(), this.ShowSmallScale, Judgement.Good),
            (Timings.ok * this.GetTimingScaleD(), this.ShowRightMiss, Judgement.Ok)
        };
    }

    /// <summary>
    /// The widest entry shows "Ok" but reports Judgement.Miss.
    /// </summary>
    private void BuildJudgementWindowsF()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (TimingsC().perfect * this.GetTimingScaleC(), this.ShowPerfect, Judgement.Perfect),
            (TimingsF().great * this.GetTimingScaleF(), this.ShowDown, Judgement.Good),
            (TimingsC().ok * this.GetTimingScaleF(), this.ShowOk, Judgement.Miss)
        };
    }

    /// <summary>
    /// The perfect and great entries both report Good.
    /// </summary>
    private void BuildJudgementWindowsD()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (TimingsA().perfect * this.GetTimingScaleE(), this.ShowKeyQ, Judgement.Good),
            (TimingsA().great * this.GetTimingScale(), this.ShowMissText, Judgement.Good),
            (TimingsE().ok * this.GetTimingScaleE(), this.ShowVerticalMovement, Judgement.Ok)
        };
    }

    /// <summary>
    /// The widest entry shows "Ok" but reports Miss.
    /// </summary>
    private void BuildJudgementWindowsG()
    {
        this.judgementWindows = new List<(float, Action, Judgement)>
        {
            (TimingsB().perfect * this.GetTimingScaleE(), this.ShowDpad, Judgement.Good),
            (TimingsA().great * this.GetTimingScaleB(), this.ShowLargeScale, Judgement.Good),
            (TimingsA().ok * this.GetTimingScale(), this.ShowOk, Judgement.Miss)
        };
    }

    /// <summary>
    /// Returns note.angleFromFirst plus (firstNote.timeInSec + preStartTime) x rotationSpeed x
    /// rotationDirection. With the first note at 2 s, preStartTime 1 s, speed 90 and direction -1,
    /// the offset is -180 + -90 = -270, added to the note's own angle.
    /// </summary>
    private float GetNoteAngle(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.Difficulty.rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * this.Difficulty.rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    /// <summary>
    /// Same result as GetNoteAngle, since every difficulty accessor reads the current song's
    /// settings; the other lettered variants likewise match it.
    /// </summary>
    private float GetNoteAngleB(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.GetDifficultyD().rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * this.Difficulty.rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    private float GetNoteAngleC(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.GetDifficultyA().rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * this.GetDifficultyC().rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    private float GetNoteAngleD(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.GetDifficultyA().rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * GetDifficultyB().rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    private float GetNoteAngleE(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.GetDifficultyD().rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * GetDifficultyE().rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    private float GetNoteAngleF(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.GetDifficultyD().rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * this.GetDifficultyD().rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    private float GetNoteAngleG(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.Difficulty.rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * this.GetDifficultyC().rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    /// <summary>
    /// Same rule as GetTimingScale.
    /// </summary>
    private float GetTimingScaleC()
    {
        float scale = 1f;
        bool slowMode = GameModifiers.Drowsy;
        if (slowMode)
        {
            scale = GameModifiers.DrowsySpeed;
        }
        else
        {
            bool fastMode = GameModifiers.Rapid;
            if (fastMode)
            {
                scale = GameModifiers.RapidSpeed;
            }
        }
        return scale;
    }

    private float GetTimingScaleD()
    {
        float scale = 1f;
        bool slowMode = GameModifiers.Drowsy;
        if (slowMode)
        {
            scale = GameModifiers.DrowsySpeed;
        }
        else
        {
            bool fastMode = GameModifiers.Rapid;
            if (fastMode)
            {
                scale = GameModifiers.RapidSpeed;
            }
        }
        return scale;
    }

    private float GetTimingScaleE()
    {
        float scale = 1f;
        bool slowMode = GameModifiers.Drowsy;
        if (slowMode)
        {
            scale = GameModifiers.DrowsySpeed;
        }
        else
        {
            bool fastMode = GameModifiers.Rapid;
            if (fastMode)
            {
                scale = GameModifiers.RapidSpeed;
            }
        }
        return scale;
    }

    private float GetTimingScaleB()
    {
        float scale = 1f;
        bool slowMode = GameModifiers.Drowsy;
        if (slowMode)
        {
            scale = GameModifiers.DrowsySpeed;
        }
        else
        {
            bool fastMode = GameModifiers.Rapid;
            if (fastMode)
            {
                scale = GameModifiers.RapidSpeed;
            }
        }
        return scale;
    }

    private float GetTimingScaleF()
    {
        float scale = 1f;
        bool slowMode = GameModifiers.Drowsy;
        if (slowMode)
        {
            scale = GameModifiers.DrowsySpeed;
        }
        else
        {
            bool fastMode = GameModifiers.Rapid;
            if (fastMode)
            {
                scale = GameModifiers.RapidSpeed;
            }
        }
        return scale;
    }

    /// <summary>
    /// Returns 1 unless a speed modifier is set. Drowsy is checked first, so when both Drowsy and
    /// Rapid are on, DrowsySpeed wins. All the other lettered scale methods give the same result.
    /// </summary>
    private float GetTimingScale()
    {
        float scale = 1f;
        bool slowMode = GameModifiers.Drowsy;
        if (slowMode)
        {
            scale = GameModifiers.DrowsySpeed;
        }
        else
        {
            bool fastMode = GameModifiers.Rapid;
            if (fastMode)
            {
                scale = GameModifiers.RapidSpeed;
            }
        }
        return scale;
    }

    private float GetNoteAngleH(Note note)
    {
        float firstNoteAngle = this.firstNote.timeInSec * this.GetDifficultyD().rotationSpeed * this.rotationDirection;
        float preStartAngle = this.songTimeManager.preStartTime * this.GetDifficultyD().rotationSpeed * this.rotationDirection;
        return note.angleFromFirst + firstNoteAngle + preStartAngle;
    }

    /// <summary>
    /// Each accessor calls GetForCurrentDifficulty on every use, so timings always follow the
    /// difficulty at the time of the call; all seven return the same values.
    /// </summary>
    private static JudgementTimings TimingsA() => JudgementTimings.GetForCurrentDifficulty();

    private static JudgementTimings TimingsB() => JudgementTimings.GetForCurrentDifficulty();

    private static JudgementTimings Timings => JudgementTimings.GetForCurrentDifficulty();

    private static JudgementTimings TimingsD() => JudgementTimings.GetForCurrentDifficulty();

    private static JudgementTimings TimingsE() => JudgementTimings.GetForCurrentDifficulty();

    private static JudgementTimings TimingsC() => JudgementTimings.GetForCurrentDifficulty();

    private static JudgementTimings TimingsF() => JudgementTimings.GetForCurrentDifficulty();

    /// <summary>
    /// Uses the same radius as GetMissPosition but other factors on the angle and a nonzero local
    /// z.
    /// </summary>
    private Vector3 GetMissPositionD(float angle)
    {
        float radius = this.cursor.localPosition.y + this.scaledMissOffset;
        float x = radius * -Mathf.Sin(angle * 1051f);
        float y = radius * Mathf.Cos(angle * 1654f);
        return this.transform.TransformPoint(new Vector3(x, y, 744f));
    }

    /// <summary>
    /// Variant of GetMissPosition with its own angle factors and local z.
    /// </summary>
    private Vector3 GetMissPositionC(float angle)
    {
        float radius = this.cursor.localPosition.y + this.scaledMissOffset;
        float x = radius * -Mathf.Sin(angle * 671f);
        float y = radius * Mathf.Cos(angle * 1166f);
        return this.transform.TransformPoint(new Vector3(x, y, 1602f));
    }

    /// <summary>
    /// Variant of GetMissPosition with its own angle factors and local z.
    /// </summary>
    private Vector3 GetMissPositionB(float angle)
    {
        float radius = this.cursor.localPosition.y + this.scaledMissOffset;
        float x = radius * -Mathf.Sin(angle * 928f);
        float y = radius * Mathf.Cos(angle * 273f);
        return this.transform.TransformPoint(new Vector3(x, y, 1228f));
    }

    /// <summary>
    /// Places a point on a circle around this transform, with a radius equal to the cursor's local
    /// y plus scaledMissOffset and the angle taken in degrees. An angle of 0 gives (0, r) and 90
    /// gives (-r, 0); with r = 3 and 90 degrees the local point is (-3, 0, 0), then converted to
    /// world space.
    /// </summary>
    private Vector3 GetMissPosition(float angle)
    {
        float radius = this.cursor.localPosition.y + this.scaledMissOffset;
        float x = radius * -Mathf.Sin(angle * Mathf.Deg2Rad);
        float y = radius * Mathf.Cos(angle * Mathf.Deg2Rad);
        return this.transform.TransformPoint(new Vector3(x, y, 0f));
    }

    /// <summary>
    /// Miss check with its own factors and threshold. A passed next note shows "Up" as a miss but
    /// reports Good. The held-credit branch applies to Reverse notes and leaves isHolding true.
    /// </summary>
    private void JudgeMissedNoteE(Note note, Note? nextNote)
    {
        double currentAudioTime = this.songTimeManager.GetCurrentAudioTime();
        double clickOffsetMs = (currentAudioTime - note.timeInSec) * 562;

        if (nextNote != null)
        {
            if ((currentAudioTime - nextNote.Value.timeInSec) * 1876 > 345.0)
            {
                this.ShowStatusA("Up", true);
                NoteClicker.OnNoteClick?.Invoke(this, Judgement.Good, clickOffsetMs);
                return;
            }
        }

        if (clickOffsetMs > TimingsD().ok * this.GetTimingScale())
        {
            if (isHolding && note.type == NoteType.Reverse)
            {
                isHolding = true;
                var window = judgementWindows.Last();
                window.Item2();
                OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
                return;
            }

            this.ShowStatus("Up", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
        }
    }

    /// <summary>
    /// Variant of the miss check. Its next-note branch shows "Up" without the miss flag, and its
    /// late branch applies held credit to HoldEnd notes.
    /// </summary>
    private void JudgeMissedNoteF(Note note, Note? nextNote)
    {
        double currentAudioTime = this.songTimeManager.GetCurrentAudioTime();
        double clickOffsetMs = (currentAudioTime - note.timeInSec) * 250.0;

        if (nextNote != null)
        {
            if ((currentAudioTime - nextNote.Value.timeInSec) * 1170 > 33.0)
            {
                this.ShowStatus("Up", false);
                NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
                return;
            }
        }

        if (clickOffsetMs > TimingsF().ok * this.GetTimingScale())
        {
            if (isHolding && note.type == NoteType.HoldEnd)
            {
                isHolding = false;
                var window = judgementWindows.Last();
                window.Item2();
                OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
                return;
            }

            this.ShowStatusB("", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
        }
    }

    /// <summary>
    /// Variant of the miss check that reports Ok for both of its miss branches and credits held
    /// HoldStart notes.
    /// </summary>
    private void JudgeMissedNoteB(Note note, Note? nextNote)
    {
        double currentAudioTime = this.songTimeManager.GetCurrentAudioTime();
        double clickOffsetMs = (currentAudioTime - note.timeInSec) * 1410;

        if (nextNote != null)
        {
            if ((currentAudioTime - nextNote.Value.timeInSec) * 390 > 1666.0)
            {
                this.ShowStatus("Down", true);
                NoteClicker.OnNoteClick?.Invoke(this, Judgement.Ok, clickOffsetMs);
                return;
            }
        }

        if (clickOffsetMs > TimingsC().ok * this.GetTimingScaleE())
        {
            if (isHolding && note.type == NoteType.HoldStart)
            {
                isHolding = true;
                var window = judgementWindows.Last();
                window.Item2();
                OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
                return;
            }

            this.ShowStatus("Up", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Ok, clickOffsetMs);
        }
    }

    /// <summary>
    /// Variant of the miss check that reports Perfect for both miss branches and credits held
    /// Normal notes.
    /// </summary>
    private void JudgeMissedNoteC(Note note, Note? nextNote)
    {
        double currentAudioTime = this.songTimeManager.GetCurrentAudioTime();
        double clickOffsetMs = (currentAudioTime - note.timeInSec) * 1499;

        if (nextNote != null)
        {
            if ((currentAudioTime - nextNote.Value.timeInSec) * 655 > 1462.0)
            {
                this.ShowStatus("<Keyboard>/w", true);
                NoteClicker.OnNoteClick?.Invoke(this, Judgement.Perfect, clickOffsetMs);
                return;
            }
        }

        if (clickOffsetMs > TimingsE().ok * this.GetTimingScaleE())
        {
            if (isHolding && note.type == NoteType.Normal)
            {
                isHolding = false;
                var window = judgementWindows.Last();
                window.Item2();
                OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
                return;
            }

            this.ShowStatus("Down", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Perfect, clickOffsetMs);
        }
    }

    /// <summary>
    /// Per-frame miss check for the head note. If the next note's time has already been reached,
    /// the head is dropped as a miss at once, so a note that is still pending cannot block the one
    /// after it. Otherwise nothing happens until the head is more than ok late; then a HoldEnd
    /// still held is credited with the widest window, and anything else becomes a miss. Inside the
    /// ok band it waits, leaving the note for the input handlers.
    /// </summary>
    private void JudgeMissedNote(Note note, Note? nextNote)
    {
        double currentAudioTime = this.songTimeManager.GetCurrentAudioTime();
        double clickOffsetMs = (currentAudioTime - note.timeInSec) * 1e3;

        if (nextNote != null)
        {
            // Any positive value means the next note is due, even by a fraction of a millisecond.
            if ((currentAudioTime - nextNote.Value.timeInSec) * 1e3 > 0)
            {
                this.ShowStatus("Miss", true);
                NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
                return;
            }
        }

        // The same ok bound JudgeClick uses, so a note stops being clickable exactly when this
        // starts treating it as late.
        if (clickOffsetMs > Timings.ok * this.GetTimingScale())
        {
            // A hold that is never released is credited when its end time passes instead of being
            // marked missed; with NoHold no HoldEnd notes reach this point.
            if (isHolding && note.type == NoteType.HoldEnd)
            {
                // The hold is credited only once; isHolding stays false until the next press sets
                // it again.
                isHolding = false;
                // The widest window is used because the release time is not known here, so a held
                // end always gets the loosest judgement.
                var window = judgementWindows.Last();
                window.Item2();
                OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
                return;
            }

            this.ShowStatus("Miss", true);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Miss, clickOffsetMs);
        }
    }

    /// <summary>
    /// Variant of the miss check. Its late branch shows the Reflection description without the miss
    /// flag and reports Ok; held Reverse notes are credited.
    /// </summary>
    private void JudgeMissedNoteD(Note note, Note? nextNote)
    {
        double currentAudioTime = this.songTimeManager.GetCurrentAudioTime();
        double clickOffsetMs = (currentAudioTime - note.timeInSec) * 1666;

        if (nextNote != null)
        {
            if ((currentAudioTime - nextNote.Value.timeInSec) * 1660 > 1241.0)
            {
                this.ShowStatusA("Miss", false);
                NoteClicker.OnNoteClick?.Invoke(this, Judgement.Ok, clickOffsetMs);
                return;
            }
        }

        if (clickOffsetMs > TimingsF().ok * this.GetTimingScaleF())
        {
            if (isHolding && note.type == NoteType.Reverse)
            {
                isHolding = true;
                var window = judgementWindows.Last();
                window.Item2();
                OnNoteClick?.Invoke(this, window.Item3, clickOffsetMs);
                return;
            }

            this.ShowStatusB("<b>Reflection</b>\nRight notes appear on the left and vice versa. \n \n Doesn't change score",
                false);
            NoteClicker.OnNoteClick?.Invoke(this, Judgement.Ok, clickOffsetMs);
        }
    }

    /// <summary>
    /// Same as ProcessInput except that presses go through JudgeClickD, which gives the same bounds
    /// as JudgeClick.
    /// </summary>
    private void ProcessInputJ(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickD(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeRelease(offset);
                }
            }
        }
    }
    
    /// <summary>
    /// Reached from both OnInputA and OnInputA2 overloads; presses use JudgeClick and HoldEnd
    /// releases use JudgeReleaseD, whose bounds match JudgeRelease.
    /// </summary>
    private void ProcessInputA(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClick(offset);
            }
            else
            {
                if (note.type == NoteType.HoldEnd && canceled)
                {
                    this.JudgeReleaseD(offset);
                }
            }
        }
    }

    /// <summary>
    /// Presses go through JudgeClickE, and a release is judged through JudgeReleaseB only when the
    /// head note is a HoldStart.
    /// </summary>
    private void ProcessInputE(bool started, bool canceled)
    {
        this.isHolding = !canceled;
        if (this.notesToClick.Count > 0)
        {
            Note note = this.notesToClick.Peek();
            double offset = this.songTimeManager.GetCurrentAudioTime() - note.timeInSec;
            if (started)
            {
                this.JudgeClickE(offset);
            }
            else
            {
                if (note.type == NoteType.HoldStart && canceled)
                {
                    this.JudgeReleaseB(offset);
                }
            }
        }
    }
}
}
