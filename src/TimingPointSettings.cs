/*
 * Drives the timing-marker panel. It mirrors the current marker into BPM and time fields, enables
 * buttons by what is possible, and turns button and field input into calls on TimingPointManager.
 * The panel refreshes once on enable and then whenever OnTimingPointChanged fires, subscribed only
 * while enabled. Add-button availability is recomputed every frame because it depends on the
 * moving playhead. Marker times here are in milliseconds, taken from audio seconds times 1000.
 */
using System.Globalization;
using Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimingPointSettings : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private TimingPointManager timingPointManager;
    [SerializeField] private SongEditor songEditor;

    [Space]
    [SerializeField] private TMP_InputField bpmField;
    [SerializeField] private TMP_InputField timeField;
    [SerializeField] private CanvasGroup offsetButtons;
    [SerializeField] private Selectable selectNextButton;
    [SerializeField] private Selectable selectPreviousButton;
    [SerializeField] private Selectable removeButton;
    [SerializeField] private Selectable addButton;
    [SerializeField] private Selectable currentTimeButton;

    private void OnEnable()
    {
        UpdateUI(timingPointManager.currentTimingPoint);
        timingPointManager.OnTimingPointChanged += UpdateUI;
    }

    private void OnDisable()
    {
        timingPointManager.OnTimingPointChanged -= UpdateUI;
    }

    /// <summary>
    /// Updates the UI.
    /// </summary>
    private void Update()
    {
        // && binds tighter than ||. With no current marker, adding needs the audio time minus the
        // song offset (ms to s via 0.001) to be above 0.25 s. For example, 0.3 s with a 100 ms
        // offset gives 0.2, so the button stays disabled. With a current marker, the playhead must
        // be more than 0.1 s from it.
        addButton.interactable = timingPointManager.currentTimingPoint == null &&
                                 (float)timeManager.GetCurrentAudioTime() - 0.001f * songEditor.songOffsetMs > 0.25f ||
                                 timingPointManager.currentTimingPoint != null &&
                                 ValidTime(timingPointManager.currentTimingPoint);
    }

    private bool ValidTime(TimingPoint timingPoint)
    {
        // True when the playhead is over 0.1 s from the marker in either direction, so a new
        // marker cannot be added within 0.1 s of the current one.
        return Mathf.Abs(timingPoint.timeInSec - (float)timeManager.GetCurrentAudioTime()) > 0.1f;
    }

    /// <summary>
    /// Adds a timing point at the current audio time.
    /// </summary>
    public void AddTimingPoint()
    {
        // Audio seconds become rounded milliseconds. The new marker takes the song-wide BPM from
        // timeManager.song.
        timingPointManager.AddTimingPoint(Extensions.Round((float)timeManager.GetCurrentAudioTime() * 1000),
            timeManager.song.bpm);
    }

    /// <summary>
    /// Updates the UI elements.
    /// </summary>
    /// <param name="currentTimingPoint">The current timing point.</param>
    private void UpdateUI(TimingPoint currentTimingPoint)
    {
        // The fields and edit buttons need a current marker. offsetButtons is disabled here when
        // there is none, which MoveTimeByAmount depends on.
        bpmField.interactable = currentTimingPoint != null;
        timeField.interactable = currentTimingPoint != null;
        offsetButtons.interactable = currentTimingPoint != null;
        removeButton.interactable = currentTimingPoint != null;
        currentTimeButton.interactable = currentTimingPoint != null;

        // Both lookups come from the manager, so before the first marker only Next is enabled.
        selectNextButton.interactable = timingPointManager.NextTimingPoint() != null;
        selectPreviousButton.interactable = timingPointManager.PreviousTimingPoint() != null;

        // With no marker, both fields show 0.
        bpmField.text = currentTimingPoint is null
            ? "0"
            : currentTimingPoint.bpm.ToString(CultureInfo.CurrentCulture);
        timeField.text = currentTimingPoint is null ? "0" : currentTimingPoint.time.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Goes to the next timing point.
    /// </summary>
    public void GoToNextTimingPoint()
    {
        var timingPoint = timingPointManager.NextTimingPoint();
        if (timingPoint is null) return;
        timingPointManager.GoToTimingPoint(timingPoint);
    }

    /// <summary>
    /// Goes to the previous timing point.
    /// </summary>
    public void GoToPreviousTimingPoint()
    {
        var timingPoint = timingPointManager.PreviousTimingPoint();
        if (timingPoint is null) return;
        timingPointManager.GoToTimingPoint(timingPoint);
    }

    /// <summary>
    /// Removes the current timing point.
    /// </summary>
    public void RemoveTimingPoint()
    {
        timingPointManager.RemoveCurrentTimingPoint();
    }

    /// <summary>
    /// Updates the BPM.
    /// </summary>
    /// <param name="input">The new BPM.</param>
    public void UpdateBpm(string input)
    {
        // Unparseable input leaves the field and the marker unchanged. Parsing uses the current
        // culture, the same one used to write the fields.
        if (!float.TryParse(input, NumberStyles.Float, CultureInfo.CurrentCulture, out var bpm)) return;
        // BPM has a floor of 30, so 20 becomes 30. The field is rewritten to show the clamped
        // value.
        bpm = Mathf.Max(bpm, 30);
        bpmField.text = bpm.ToString(CultureInfo.CurrentCulture);
        timingPointManager.ChangeBpm(bpm);
    }

    /// <summary>
    /// Updates the time.
    /// </summary>
    /// <param name="input">The new time.</param>
    public void UpdateTime(string input)
    {
        if (!float.TryParse(input, NumberStyles.Float, CultureInfo.CurrentCulture, out var time)) return;
        // Time has a floor of the offset plus 500 ms. With offsetInMs 100, an input of 300 becomes
        // 600.
        time = Mathf.Max(time, timeManager.offsetInMs + 500);
        timeField.text = time.ToString(CultureInfo.CurrentCulture);
        timingPointManager.ChangeTime(time);
    }

    /// <summary>
    /// Sets the time to the current time.
    /// </summary>
    public void SetToCurrentTime()
    {
        // Uses the same seconds-to-rounded-milliseconds conversion as AddTimingPoint, without the
        // floor that UpdateTime applies.
        var time = Extensions.Round((float)timeManager.GetCurrentAudioTime() * 1000);
        timingPointManager.ChangeTime(time);
        timeField.text = time.ToString(CultureInfo.CurrentCulture);
    }

    public void MoveTimeByAmount(float offset)
    {
        // Throws NullReferenceException if there is no current marker. In that case UpdateUI makes
        // offsetButtons non-interactable.
        var time = timingPointManager.currentTimingPoint.time + offset;
        timingPointManager.ChangeTime(time);
        timeField.text = time.ToString(CultureInfo.CurrentCulture);
    }
}
