/*
 * Animates one input disc: its dashes scroll continuously, and presses and releases pop the cursor
 * and play hit sounds. PressKey maps an Input System callback to StartInput on start and EndInput
 * on cancel. Each input snaps the cursor larger and tweens it back to its starting scale,
 * cancelling the previous tween. A release also plays a sound when the next note waiting in the
 * NoteClicker is a hold end and that preference is on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects;

public class DiscController : MonoBehaviour
{
    [Space]
    public Transform cursor;

    public bool rightDisc = true;

    [SerializeField] private Shapes.Disc disc;

    [SerializeField] private NoteClicker clicker;

    public AudioClip hitSoundClip;

    [SerializeField] private float hitSoundPitch = 1.2f;

    [Space]
    [SerializeField] private float scaleTweenTime;
    [SerializeField] private LeanTweenType tweenType;

    [Space]
    [SerializeField] private float discRotationSpeed = 5;

    private Vector3 startScale;

    [SerializeField] private float scaleSize = 1.2f;

    private int tweenId = 0;

    private void Start()
    {
        if (cursor == null)
        {
            return;
        }

        // This scale is the rest size that every press and release tween returns to.
        startScale = cursor.transform.localScale;
    }

    private void Update()
    {
        // DashOffset drops by 1 once past 1, keeping it near 0–1 as it scrolls.
        disc.DashOffset += Time.deltaTime * discRotationSpeed;

        if (disc.DashOffset > 1)
        {
            disc.DashOffset -= 1;
        }
    }

    public void PressKey(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        // started and canceled map to press and release; other phases are ignored.
        if (ctx.started)
        {
            StartInput();
        }
        else if (ctx.canceled)
        {
            EndInput();
        }
    }

    public void StartInput()
    {
        // Don't process anything when disabled
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // A press overshoots to 1.1 × scaleSize (1.32 with the default 1.2), while a release snaps
        // only to scaleSize.
        cursor.localScale = (scaleSize * 1.1f).ToVector3();
        LeanTween.cancel(tweenId);
        tweenId = cursor.LeanScale(startScale, scaleTweenTime).setEase(tweenType).uniqueId;

        if (!PlayerPreferences.MuteHitsounds)
        {
            // The left disc plays 0.1 higher in pitch: 1.3 against 1.2 by default.
            AudioManager.Play(hitSoundClip, 0.5f, rightDisc ? hitSoundPitch : hitSoundPitch + 0.1f);
        }
    }

    public void EndInput()
    {
        // Don't process anything when disabled
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        cursor.localScale = scaleSize.ToVector3();
        LeanTween.cancel(tweenId);
        tweenId = cursor.LeanScale(startScale, scaleTweenTime).setEase(tweenType).uniqueId;

        // Play hitsound when letting go on a hold end note as well
        if (clicker.notesToClick.Count <= 0)
        {
            return;
        }

        // Peek is reached only after the count check above, so it never runs on an empty queue.
        if (PlayerPreferences.HoldReleaseHitsound && !PlayerPreferences.MuteHitsounds &&
            clicker.notesToClick.Peek().type == NoteType.HoldEnd)
        {
            AudioManager.Play(hitSoundClip, 0.5f, rightDisc ? hitSoundPitch : hitSoundPitch + 0.1f);
        }
    }
}
