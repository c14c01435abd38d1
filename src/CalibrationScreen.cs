/*
 * Plays a fixed-tempo calibration track and measures how far the player's presses land from the
 * nearest beat, so that a global audio offset can be chosen. Enabling the screen zeroes the global
 * offset, clears earlier presses, pauses the menu music and starts the calibration clip from time
 * zero; disabling it resumes the menu music and stops the clip. Each frame, Update places the
 * audio time between its surrounding beats to drive two pulsing circles. Input-action presses and
 * finger presses inside the padded tap image both end in the private RegisterInput, which keeps
 * offsets within 100 ms and refreshes the average and median shown; the Apply methods copy one of
 * them into GlobalOffset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using System.Linq;
using Utils;

public class CalibrationScreen : MonoBehaviour
{
    [SerializeField] private MenuPlaylistPlayer musicPlayer = null;
    [SerializeField] private TimeManager timeManager = null;

    [SerializeField] private AudioClip calibrationAudio;

    [Space, SerializeField] private float bpm = 140; // This could will always be static anyway :)
    [SerializeField] private float circleBeatScale = 1.1f;

    // UI
    [Space, SerializeField] private GameObject normalMainText;
    [SerializeField] private GameObject mobileMainText;
    [SerializeField] private Image tapImage;
    [SerializeField] private Vector2 tapImagePadding;

    [Space, SerializeField] private InputActionReference leftInput;
    [SerializeField] private InputActionReference rightInput;

    [SerializeField] private TextMeshProUGUI mainText;
    [SerializeField] private TextMeshProUGUI offsetsText;

    [Space, SerializeField] private Transform approachCircle;
    [SerializeField] private Vector2 approachCircleMinMaxScale;
    [SerializeField] private Transform normalCircle;

    private float timePerBeat;

    List<float> inputs = new();

    private void Start()
    {
        // Seconds per beat, e.g. 60 / 140 ≈ 0.4286 s at the default tempo; the snap helpers use it
        // as their step.
        timePerBeat = 60f / bpm;
    }

    private bool enchancedTouchWasntEnabled;

    private void OnEnable()
    {
        GlobalOffset.OffsetMs = 0;
        inputs.Clear();

        UpdateOffsetUI();

        // The prompt names only the first binding of each action.
        mainText.text = $"Press {leftInput.action.bindings[0].ToDisplayString()} or {rightInput.action.bindings[0].ToDisplayString()} to the beat. " +
            $"\nJoin in whenever you're ready. " +
            $"\nKeep pressing for better results.";

        musicPlayer.Pause();
        timeManager.SetClip(calibrationAudio);
        // Starting at time zero puts beats at whole multiples of timePerBeat from the clip start,
        // which the snap helpers assume.
        timeManager.InitTime(0);
        timeManager.Play();

        normalMainText.SetActive(true);
        mobileMainText.SetActive(false);
    }

    private void OnDisable()
    {
        musicPlayer.Play();
        timeManager.Stop();
    }

    private void OnFingerDown(UnityEngine.InputSystem.EnhancedTouch.Finger finger)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        var touchPosition = finger.screenPosition;

        // The finger position is in screen pixels and is tested against the padded rectangle built
        // around the image.
        if (GetImageBounds(tapImage, tapImagePadding).Contains(touchPosition))
        {
            RegisterInput();
        }
    }

    /// <summary>
    /// Calculates image bounds from center.
    /// </summary>
    private static Rect GetImageBounds(Graphic image, Vector2 padding)
    {
        Rect localRect = image.rectTransform.rect;
        Vector2 center = image.rectTransform.position;
        Vector2 size = localRect.size;

        Vector2 halfSize = size / 2;

        Vector2 bottomLeft = center - halfSize;
        Vector2 topRight = center + halfSize;

        // The rectangle is centred on the transform position, sized by the local rect and grown by
        // the padding on every side, e.g. a 200×100 image at (500, 300) with padding (10, 10)
        // covers x 390–610 and y 240–360.
        Rect screenRect = new Rect(bottomLeft, size);
        screenRect.xMin -= padding.x;
        screenRect.xMax += padding.x;
        screenRect.yMin -= padding.y;
        screenRect.yMax += padding.y;

        return screenRect;
    }

    private void Update()
    {
        float currentTime = (float)timeManager.GetCurrentAudioTime();

        // For example, at 1.0 s the previous beat is about 0.857 s, the next is about 1.286 s, and
        // lerpTime is about 0.33; exactly on a beat both are equal and InverseLerp gives 0.
        float previousBeat = SnapDown(currentTime, timePerBeat);
        float nextBeat = SnapUp(currentTime, timePerBeat);

        float lerpTime = Mathf.InverseLerp(previousBeat, nextBeat, currentTime);

        // Animates the approach circle growing and shrinking
        approachCircle.transform.localScale = Mathf.Lerp(approachCircleMinMaxScale.y, approachCircleMinMaxScale.x, lerpTime).ToVector3().WithZ(1);
        
        // Animates the normal circle starting fast and slowing to a steady beat
        normalCircle.transform.localScale = Mathf.Lerp(circleBeatScale, 1, EaseOutQuint(lerpTime)).ToVector3().WithZ(1);
    }

    private float EaseOutQuint(float x)
    {
        // Rises fast and flattens near 1, e.g. x = 0.5 gives 1 − 0.5^5 ≈ 0.969.
        return 1 - Mathf.Pow(1 - x, 5);
    }

    public void RegisterInput(InputAction.CallbackContext ctx)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // Only the started phase counts, so a single press adds one offset, not one per phase.
        if (!ctx.started)
        {
            return;
        }

        RegisterInput();
    }

    private void RegisterInput()
    {
        float currentTime = (float)timeManager.GetCurrentAudioTime();

        float nearestBeat = SnapClosest(currentTime, timePerBeat);
        // Positive when the press comes before the beat: beat 0.857 s, press at 0.8 s gives about
        // +57 ms; a press at 0.6 s snaps to 0.4286 s and gives about −171 ms.
        float offset = (nearestBeat - currentTime) * 1000;

        // Presses more than 100 ms from any beat are dropped and not counted.
        if (Mathf.Abs(offset) > 100)
        {
            return;
        }

        inputs.Add(offset);

        UpdateOffsetUI();
    }

    

    private int Average()
    {
        if (inputs.Count == 0)
        {
            // LINQ's Average throws on an empty sequence, so no presses reports 0.
            return 0;
        }

        return inputs.Average().Round();
    }

    private int Median()
    {
        var maybeMedian = inputs.Median();

        // A median with no value is shown and applied as 0.
        if (!maybeMedian.HasValue)
        {
            return 0;
        }

        float median = (float)maybeMedian;
        return median.Round();
    }

    private void UpdateOffsetUI()
    {
        offsetsText.text = $"Avg. offset: {Average()}ms " + $"\nMedian offset: {Median()}ms";
    }

    public void ApplyAverageOffset()
    {
        GlobalOffset.OffsetMs = Average();
    }

    public void ApplyMedianOffset()
    {
        GlobalOffset.OffsetMs = Median();
    }

    // -- Some basic math utilities

    private static float SnapClosest(float value, float step)
    {
        // For example, value 1.0 with step 0.4286 snaps to about 0.857 here, 0.857 in SnapDown and
        // 1.286 in SnapUp.
        return Mathf.Round(value / step) * step;
    }

    private static float SnapDown(float value, float step)
    {
        return Mathf.Floor(value / step) * step;
    }

    private static float SnapUp(float value, float step)
    {
        return Mathf.Ceil(value / step) * step;
    }
}
