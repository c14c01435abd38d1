/*
 * Draws the arc of a hold note on a rotating disc and keeps it in step with the cursor.
 * NoteSpawner passes in the end notes, end time and angles through Init. Each frame,
 * CalculateAngles pins the near end of the arc to the cursor once the cursor has passed it and
 * limits the arc length. SetAngles then writes the result to every Shapes.Disc and to the end
 * line. A miss on either end note dims the arc, the global fail and respawn events hide and show
 * it, and it destroys itself once the audio passes the end time.
 */
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityTemplateProjects;

public class HoldBody : MonoBehaviour
{
    [SerializeField] private float startAngle;
    [SerializeField] private float endAngle;
    /// <summary>
    /// Longest arc, in degrees, drawn ahead of the near end; Init tweens it up from zero over
    /// extendTime so the body grows in.
    /// </summary>
    [SerializeField] private float maxShownAngle;

    [SerializeField] private Shapes.Disc[] arcs;

    [FormerlySerializedAs("endLine")]
    [SerializeField] private Transform endLineTransform;

    [Space]
    [SerializeField] private float extendTime = 0.25f;
    [SerializeField] private LeanTweenType extendType;

    [Space]
    [SerializeField] private float missAlpha = 0.1f;

    private TimeManager timeManager;
    public CursorRotator cursorRotator;
    private float endTime;
    private NoteClicker noteClicker;

    private Shapes.Line endLine;

    //The notes at the start and end of the hold.
    private Note frontNote;
    private Note endNote;

    /// <summary>
    /// Awake saves the inspector value of maxShownAngle here, because Init sets the field to 0
    /// before tweening back up to it.
    /// </summary>
    private float startMaxShownAngle;
    /// <summary>
    /// Is 1 when the end angle is larger than the start angle, otherwise -1; every angle offset is
    /// multiplied by it.
    /// </summary>
    private int dir;
    private bool failed;

    private void Awake()
    {
        startMaxShownAngle = maxShownAngle;
        endLine = endLineTransform.GetComponentInChildren<Shapes.Line>();

        // These are removed only in OnDestroy, not in OnDisable, because DisableOnFail deactivates
        // this object and it must still receive OnContinue.
        HealthManager.OnLose += DisableOnFail;
        HealthManager.OnContinue += EnableOnRespawn;
    }

    public void Init(CursorRotator _cursorRotator, TimeManager _timeManager, NoteClicker _clicker, Note _endNote,
                     Note _frontNote, float _endTime, float _startAngle, float _endAngle)
    {
        cursorRotator = _cursorRotator;
        noteClicker = _clicker;
        endAngle = _endAngle;
        startAngle = _startAngle;
        timeManager = _timeManager;
        endTime = _endTime;
        endNote = _endNote;
        frontNote = _frontNote;

        maxShownAngle = 0;
        LeanTween.value(gameObject, val => maxShownAngle = val, 0, startMaxShownAngle, extendTime).setEase(extendType);

        //Find the direction to move the hold body in
        dir = startAngle - endAngle < 0 ? 1 : -1;

        CalculateAngles();
        ChangeAlpha(1);
        noteClicker.OnNoteMiss += GreyOutOnMiss;
    }

    public void Init(HoldBody parentHoldBody)
    {
        // Copies every setting from a body that is already set up; the parent's Init must have run
        // first, or these references are null.
        Init(parentHoldBody.cursorRotator, parentHoldBody.timeManager, parentHoldBody.noteClicker,
             parentHoldBody.endNote, parentHoldBody.frontNote, parentHoldBody.endTime, parentHoldBody.startAngle,
             parentHoldBody.endAngle);
    }

    private void GreyOutOnMiss(Note note)
    {
        // Links the missed note to this hold by time alone: it matches if it is within 0.1 of the
        // start note's or end note's time.
        if (System.Math.Abs(note.time - endNote.time) < 0.1f
            || System.Math.Abs(note.time - frontNote.time) < 0.1f)
        {
            ChangeAlpha(missAlpha);
        }
    }

    private void OnDisable()
    {
        if (noteClicker != null)
        {
            noteClicker.OnNoteMiss -= GreyOutOnMiss;
        }
    }

    private void OnDestroy()
    {
        HealthManager.OnLose -= DisableOnFail;
        HealthManager.OnContinue -= EnableOnRespawn;
    }

    private void DisableOnFail()
    {
        gameObject.SetActive(false);
        failed = true;
    }

    private void EnableOnRespawn()
    {
        gameObject.SetActive(true);
        failed = false;
        if (noteClicker != null)
        {
            noteClicker.OnNoteMiss += GreyOutOnMiss;
        }
    }

    private void Update()
    {
        if (failed)
        {
            return;
        }
        
        if ((float) timeManager.GetCurrentAudioTime() > endTime)
        {
            Destroy(gameObject);
            return;
        }

        CalculateAngles();
    }

    private void CalculateAngles()
    {
        //Find the start angle
        float diff = startAngle - cursorRotator.Angle;
        // After the sign flip, diff is positive exactly when the cursor has moved past startAngle
        // in the hold's direction.
        diff *= -dir;
        float sAngle = startAngle;
        if (diff > 0)
        {
            // Because dir squared is 1, this equals the cursor angle. With dir 1, start 10 and
            // cursor 30, diff becomes 20 and sAngle becomes 30.
            sAngle = startAngle + diff * dir;
        }

        //Find the end angle
        float eAngle = Mathf.Clamp(maxShownAngle, 0, Mathf.Abs(endAngle - sAngle));
        eAngle *= dir;
        eAngle += sAngle;
        SetAngles(sAngle, eAngle);
    }

    /// <summary>
    /// Normalizes an angle to the 180 range 
    /// </summary>
    private float NormalizeAngle(float a)
    {
        return a - 180 * Mathf.Floor((a + 180) / 180);
    }

    private static float Mod(float a, float n)
    {
        return a - Mathf.Floor(a / n) * n;
    }

    //This recursive method always converts the angles into the 0 to 360 range, then adds the sign
    //back in once the angles are inside that range
    private static Vector2 ToArcAngles(Vector2 angles, Vector2 signs)
    {
        // Both angles drop by 360 together, so the span between them is kept. For -370 and -400,
        // the values 370 and 400 become 10 and 40, then -10 and -40.
        if (angles.x < 360 && angles.y < 360)
        {
            return new Vector2(angles.x * signs.x, angles.y * signs.y);
        }
        else
        {
            return ToArcAngles(new Vector2(angles.x - 360, angles.y - 360), signs);
        }
    }

    public void SetAngles(float start, float end)
    {
        Vector2 arcAngles =
            ToArcAngles(new Vector2(Mathf.Abs(start), Mathf.Abs(end)), new Vector2(Mathf.Sign(start), Mathf.Sign(end)));
        foreach (Shapes.Disc arc in arcs)
        {
            arc.AngRadiansStart = arcAngles.x * Mathf.Deg2Rad;
            arc.AngRadiansEnd = arcAngles.y * Mathf.Deg2Rad;
        }

        // The end line's Z rotation takes the same degree value as the arc's end, so the line sits
        // at the tip of the arc.
        endLineTransform.localEulerAngles = endLineTransform.localEulerAngles.WithZ(arcAngles.y);
    }

    private void ChangeAlpha(float newAlpha)
    {
        foreach (Shapes.Disc arc in arcs)
        {
            arc.Color = arc.Color.WithAlpha(newAlpha);
        }

        endLine.Color = endLine.Color.WithAlpha(newAlpha);
    }
    
    public void DisableAllRenderers()
    {
        // Hides the body by turning off its renderer components only; the object stays active and
        // Update keeps running.
        arcs.ForEach(arc => arc.enabled = false);
        endLine.enabled = false;
    }
}
