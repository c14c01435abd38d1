/*
 * Drives the song editor's side panels. It swaps between the insert, single-note, multi-note and
 * event-settings panels as selections are reported, and each LateUpdate rewrites the selected
 * note's or event's fields and the zoom and snap sliders from live data. UI callbacks write
 * straight into the selected TimelineNote or SongEvent. Note edits go through the NoteTimeline for
 * undo states, side changes and hold-note conversion. Note and event times are clamped between the
 * timeline's song offset and the clip length in milliseconds.
 */
using System.Collections.Generic;
using System.Globalization;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utils;

public class SongEditorUI : MonoBehaviour
{
    [SerializeField]
    private NoteTimeline timeline;
    [SerializeField]
    private Button pause;
    [SerializeField]
    private Button unpause;

    [Header("NoteSettings")]
    [SerializeField]
    private GameObject noteSettingsPanel;
    [SerializeField]
    private GameObject multipleNoteSettingsPanel;
    [SerializeField]
    private GameObject noteInsertPanel;
    [SerializeField]
    private TMP_InputField noteTimeField;
    [SerializeField]
    private TMP_Dropdown noteTypeField;
    [SerializeField]
    private TextMeshProUGUI noteSideText;

    [Header("Timeline buttons")]
    [SerializeField]
    private Slider snapSlider;
    [SerializeField]
    private TextMeshProUGUI snapSliderText;
    [SerializeField]
    private Slider zoomSlider;
    [SerializeField]
    private TextMeshProUGUI zoomSliderText;

    [Header("Note buttons")]
    [SerializeField]
    private Button removeButton;
    [SerializeField]
    private Button copyButton;
    [SerializeField]
    private Button pasteButton;

    [Header("EventSettings")]
    [SerializeField]
    private GameObject eventSettingsPanel;
    [SerializeField]
    private GameObject eventInsertPanel;

    [Space]
    [SerializeField]
    private Toggle eventColorToggle;
    [SerializeField]
    private Toggle eventParticlesToggle;
    [SerializeField]
    private Toggle eventSpecialToggle;

    [Space]
    [SerializeField]
    private TMP_InputField eventTimeField;
    [SerializeField]
    private TMP_InputField eventColorTransitionTimeField;
    [SerializeField]
    private TMP_InputField eventParticlesDurationField;
    [SerializeField]
    private TMP_Dropdown eventParticleTypeField;
    [SerializeField]
    private CanvasGroup colorGroup;
    [SerializeField]
    private CanvasGroup particlesGroup;

    [Space]
    [SerializeField]
    private TMP_InputField rInputField;
    [Space]
    [SerializeField]
    private TMP_InputField gInputField;
    [Space]
    [SerializeField]
    private TMP_InputField bInputField;
    [SerializeField]
    private Slider rSlider;
    [SerializeField]
    private Slider gSlider;
    [SerializeField]
    private Slider bSlider;

    [Space]
    [SerializeField]
    private GameObject oneShotSettings;
    [SerializeField]
    private Toggle eventOneshotToggle;
    [SerializeField]
    private TMP_InputField eventOneshotHoldTimeField;
    [SerializeField]
    private TMP_InputField eventOneShotTransitionBackTimeField;

    [SerializeField]
    private int maxColorValue = 80;

    [Space]
    [SerializeField]
    private List<ParticleSystem> particleTypes = new List<ParticleSystem>();

    /// <summary>
    /// This is the single note being shown. It is null when no note or several notes are selected,
    /// and LateUpdate refreshes the note panel only while it is set.
    /// </summary>
    private TimelineNote selectedNote;
    /// <summary>
    /// Clip length in whole milliseconds, used as the upper bound for note and event times. It is
    /// set in OnEnable.
    /// </summary>
    private int maxSongMs;
    private SongEvent selectedSongEvent;
    private SongEvent lastSelectedEvent;
    /// <summary>
    /// ChangeNoteSide searches this list for side conflicts. It is filled from timeline.notes
    /// inside the deferred callback in OnEnable.
    /// </summary>
    private List<TimelineNote> allNotes = new List<TimelineNote>();

    /// <summary>
    /// The angle field and override toggle are built by cloning existing controls the first time
    /// UpdateNoteUI runs.
    /// </summary>
    private TMP_InputField noteAngleField;
    private Toggle angleOverrideToggle;

    private void OnEnable()
    {
        noteInsertPanel.SetActive(true);
        noteSettingsPanel.SetActive(false);
        multipleNoteSettingsPanel.SetActive(false);
        eventInsertPanel.SetActive(true);
        eventSettingsPanel.SetActive(false);

        // Example: a 185.4 s clip gives 185400 ms.
        maxSongMs = (GetComponentInParent<TimeManager>().song.clip.length * 1000f).Floor();

        // This is deferred through WaitUtils.Wait by Time.deltaTime. The buttons, which the
        // Register methods may have swapped, are disabled and the note list is taken inside that
        // callback.
        WaitUtils.Wait(Time.deltaTime, false, () =>
        {
            removeButton.interactable = false;
            copyButton.interactable = false;
            pasteButton.interactable = false;
            allNotes = timeline.notes;
        });

        // Takes the first TMP_Dropdown found in the scene. If it still has four options, they are
        // replaced with five playback speeds, and 1x (index 4) is selected without firing its
        // callback.
        var speedDropdown = FindObjectsOfType<TMP_Dropdown>()[0];
        if (speedDropdown.options.Count == 4)
        {
            speedDropdown.ClearOptions();
            speedDropdown.AddOptions(new List<string> { "0.125x", "0.25x", "0.5x", "0.75x", "1x" });
            speedDropdown.SetValueWithoutNotify(4);
        }
    }

    /// <summary>
    /// Lets other code substitute the buttons whose interactable state this panel switches on
    /// selection changes.
    /// </summary>
    public void RegisterRemoveButton(Button button)
    {
        removeButton = button;
    }

    public void RegisterCopyButton(Button button)
    {
        copyButton = button;
    }

    public void RegisterPasteButton(Button button)
    {
        pasteButton = button;
    }

    /// <summary>
    /// The refresh runs every frame after Update, so the panels follow values changed anywhere
    /// earlier in the frame.
    /// </summary>
    private void LateUpdate()
    {
        if (selectedNote != null)
        {
            UpdateNoteUI();
        }

        if (selectedSongEvent != null)
        {
            UpdateEventUI();
        }

        UpdateTimelineButtonsUI();
    }

    private void UpdateTimelineButtonsUI()
    {
        zoomSlider.maxValue = 50f;
        // The label subtracts one from barWidth, so a barWidth of 11 reads "10/50".
        zoomSliderText.text = $"Zoom level: \n{timeline.barWidth - 1f}/50";
        snapSliderText.text = $"Beat snap divisor: \n1/{timeline.beatSnapDivisor}";

        // The sliders follow the timeline every frame, so zoom or snap changed elsewhere shows up
        // here too.
        zoomSlider.value = timeline.barWidth;
        snapSlider.value = timeline.beatSnapDivisor;
    }

    public void TogglePauseButtons(bool paused)
    {
        pause.gameObject.SetActive(!paused);
        unpause.gameObject.SetActive(paused);
    }

    /// <summary>
    /// Enables remove and copy for a single note. Paste keeps whatever state EnablePasteButton or
    /// OnEnable gave it.
    /// </summary>
    public void ShowNoteSettings(TimelineNote note)
    {
        selectedNote = note;

        noteInsertPanel.SetActive(false);
        noteSettingsPanel.SetActive(true);
        multipleNoteSettingsPanel.SetActive(false);
        UpdateNoteUI();

        removeButton.interactable = true;
        copyButton.interactable = true;
    }

    public void ShowMultipleNoteSettings()
    {
        // Clearing selectedNote stops the per-frame single-note refresh while several notes are
        // selected.
        selectedNote = null;

        noteInsertPanel.SetActive(false);
        noteSettingsPanel.SetActive(false);
        multipleNoteSettingsPanel.SetActive(true);

        removeButton.interactable = true;
        copyButton.interactable = true;
    }

    private void UpdateNoteUI()
    {
        // The dropdown index is read and written as the integer value of NoteType, so these four
        // labels must stay in that enum's order.
        if (noteTypeField.options.Count != 4)
        {
            noteTypeField.ClearOptions();
            noteTypeField.AddOptions(new List<string> { "Normal", "Reverse", "Hold Start", "Hold End" });
        }

        if (noteAngleField == null)
        {
            // The angle field is cloned from the time field and relabelled through its third text
            // child. It is moved 140 units down, gets decimal validation, and has its runtime
            // listeners replaced with OnCustomNoteAngle.
            noteAngleField = Instantiate(noteTimeField, noteSettingsPanel.transform);
            noteAngleField.GetComponentsInChildren<TextMeshProUGUI>()[2].SetText("Angle", true);
            noteAngleField.transform.localPosition -= new Vector3(0f, 140f);
            noteAngleField.onValueChanged.RemoveAllListeners();
            noteAngleField.onValueChanged.AddListener(OnCustomNoteAngle);
            noteAngleField.characterValidation = TMP_InputField.CharacterValidation.Decimal;
        }

        if (angleOverrideToggle == null)
        {
            // RemoveAllListeners drops only runtime listeners. Listeners assigned in the inspector
            // survive the clone, so this toggle still calls ToggleEventColorPanel.
            angleOverrideToggle = Instantiate(eventColorToggle, noteSettingsPanel.transform);
            var toggleLabel = angleOverrideToggle.GetComponentsInChildren<TextMeshProUGUI>()[0];
            toggleLabel.SetText("New Angle", true);
            angleOverrideToggle.GetComponentsInChildren<TextMeshProUGUI>()[0].transform.localPosition += new Vector3(40f, 0f);
            angleOverrideToggle.transform.localPosition = noteAngleField.transform.localPosition + new Vector3(160f, 0f);
            angleOverrideToggle.onValueChanged.RemoveAllListeners();
        }

        angleOverrideToggle.isOn = selectedNote.overrideAngle;
        noteAngleField.enabled = selectedNote.overrideAngle;
        // A field that has focus is left alone, so the per-frame refresh does not overwrite what
        // the user is typing.
        if (EventSystem.current.currentSelectedGameObject != noteAngleField.gameObject)
            noteAngleField.text = selectedNote.overrideAngle ? selectedNote.newAngle.ToString() : "Default";

        if (EventSystem.current.currentSelectedGameObject != noteTimeField.gameObject)
        {
            noteTimeField.text = selectedNote.time.ToString(CultureInfo.InvariantCulture);
        }

        noteTypeField.value = (int)selectedNote.type;
        noteSideText.text = $"Side: {selectedNote.side}";
    }

    public void HideNoteSettings()
    {
        selectedNote = null;

        noteInsertPanel.SetActive(true);
        noteSettingsPanel.SetActive(false);
        multipleNoteSettingsPanel.SetActive(false);

        removeButton.interactable = false;
        copyButton.interactable = false;
    }

    public void ChangeNoteTime(string newTimeString)
    {
        // Empty input, and notes with an overridden angle, leave the time unchanged.
        if (string.IsNullOrEmpty(newTimeString) || selectedNote.overrideAngle)
        {
            return;
        }

        // The undo state is recorded before the new time is written. The time is clamped to the
        // song: 90000 against a 60000 ms clip becomes 60000.
        timeline.CreateUndoState(true);

        float newTime = float.Parse(newTimeString, CultureInfo.InvariantCulture);
        newTime = Mathf.Clamp(newTime, timeline.songOffsetMs, maxSongMs);
        selectedNote.time = newTime;
    }

    public void ChangeNoteType(int newType)
    {
        // Switching directly between two hold note types is not allowed
        if (selectedNote.type >= NoteType.HoldStart && newType >= (int)NoteType.HoldStart)
        {
            return;
        }

        if ((int)selectedNote.type == newType)
        {
            return;
        }

        // The undo state is captured only after both early returns, so rejected changes leave no
        // undo step.
        timeline.CreateUndoState(true);

        // Order matters here. A hold note is converted back while its type is still a hold type,
        // and a new hold type is set before ChangeToHoldNote runs. Example: Hold Start to Normal
        // calls only ChangeFromHoldNote, while Normal to Hold End sets the type and then calls
        // ChangeToHoldNote.
        if (selectedNote.type >= NoteType.HoldStart && newType < (int)NoteType.HoldStart)
        {
            timeline.ChangeFromHoldNote(selectedNote);
        }

        selectedNote.type = (NoteType)newType;

        if (newType >= (int)NoteType.HoldStart)
        {
            timeline.ChangeToHoldNote(selectedNote);
        }
    }

    public void ChangeNoteSide()
    {
        float time = selectedNote.time;

        // The switch is refused while any note on the other side lies within 5 ms. With the
        // selected note at 1000 ms, a note at 1003 ms on the other side blocks it. The selected
        // note itself never matches, because its side is equal.
        var blockingNote = allNotes.Find(note => note.side != selectedNote.side && System.Math.Abs(note.time - time) < 5f);
        if (blockingNote == null)
        {
            timeline.ContextAwareChangeSide(selectedNote, true);
        }
    }

    public void ChangeMultipleNotesSides()
    {
        timeline.ChangeMultipleNotesSides();
    }

    public void SetBeatDivisor(float newDivisor)
    {
        // The slider value is truncated to an int, so 4.0 gives 1/4 snapping.
        timeline.beatSnapDivisor = (int)newDivisor;
    }

    public void SetZoom(float newZoom)
    {
        timeline.barWidth = newZoom;
    }

    public void EnablePasteButton()
    {
        pasteButton.interactable = true;
    }

    public void ShowEventSettings(SongEvent songEvent)
    {
        lastSelectedEvent = selectedSongEvent;
        selectedSongEvent = songEvent;
        // The fields are filled before the panels swap, and remove and copy are then enabled for
        // the event.
        UpdateEventUI();

        eventInsertPanel.SetActive(false);
        eventSettingsPanel.SetActive(true);

        removeButton.interactable = true;
        copyButton.interactable = true;
    }

    private void UpdateEventUI()
    {
        // The index comes from GetParticlesIndex, which is the inverse of EventSetParticlesType.
        eventParticleTypeField.value = GetParticlesIndex(selectedSongEvent.particlesEvent.particles);

        var color = selectedSongEvent.colorChangeEvent.color;
        // Channels are shown on a 0–255 scale; 0.5 gives 127.5, which passes through Round() for
        // both the text and the slider.
        rInputField.text = (color.r * 255f).Round().ToString(CultureInfo.InvariantCulture);
        gInputField.text = (color.g * 255f).Round().ToString(CultureInfo.InvariantCulture);
        bInputField.text = (color.b * 255f).Round().ToString(CultureInfo.InvariantCulture);

        // Each maximum is set to 255 before the value is assigned, so a smaller inspector maximum
        // cannot clamp the value.
        rSlider.maxValue = 255f;
        rSlider.value = (color.r * 255f).Round();
        gSlider.maxValue = 255f;
        gSlider.value = (color.g * 255f).Round();
        bSlider.maxValue = 255f;
        bSlider.value = (color.b * 255f).Round();

        if (!IsSelected(eventTimeField.gameObject))
        {
            // The event time uses the invariant culture to match its parse in EventSetTime. The
            // duration fields below use the current culture to match their TryParse calls.
            eventTimeField.text = selectedSongEvent.time.ToString(CultureInfo.InvariantCulture);
        }

        if (!IsSelected(eventColorTransitionTimeField.gameObject))
        {
            eventColorTransitionTimeField.text = selectedSongEvent.colorChangeEvent.transitionTime.ToString(CultureInfo.CurrentCulture);
        }

        if (!IsSelected(eventParticlesDurationField.gameObject))
        {
            eventParticlesDurationField.text = selectedSongEvent.particlesEvent.duration.ToString(CultureInfo.CurrentCulture);
        }

        if (!IsSelected(eventOneshotHoldTimeField.gameObject))
        {
            eventOneshotHoldTimeField.text = selectedSongEvent.colorChangeEvent.holdDuration.ToString(CultureInfo.CurrentCulture);
        }

        if (!IsSelected(eventOneShotTransitionBackTimeField.gameObject))
        {
            eventOneShotTransitionBackTimeField.text = selectedSongEvent.colorChangeEvent.transitionBackTime.ToString(CultureInfo.CurrentCulture);
        }

        // One-shot options appear only for color-change events. The hold and transition-back
        // fields appear only when one-shot is also on.
        oneShotSettings.SetActive(selectedSongEvent.colorChange);

        eventColorToggle.isOn = selectedSongEvent.colorChange;
        eventParticlesToggle.isOn = selectedSongEvent.particles;
        eventSpecialToggle.isOn = selectedSongEvent.specialSection;

        bool oneShot = selectedSongEvent.colorChange && selectedSongEvent.colorChangeEvent.oneShot;
        eventOneshotToggle.isOn = oneShot;
        eventOneshotHoldTimeField.gameObject.SetActive(oneShot);
        eventOneShotTransitionBackTimeField.gameObject.SetActive(oneShot);
    }

    private int GetParticlesIndex(ParticleSystem particles)
    {
        // Matching is by object name. A null or unrecognised particle system maps to index 0.
        if (particles == null)
        {
            return 0;
        }

        for (int i = 0; i < particleTypes.Count; i++)
        {
            if (particles.name == particleTypes[i].name)
            {
                return i;
            }
        }

        return 0;
    }

    public void HideEventSettings()
    {
        selectedSongEvent = null;

        eventInsertPanel.SetActive(true);
        eventSettingsPanel.SetActive(false);

        // Remove and copy stay enabled while the multi-note panel is open, because that note
        // selection is still active.
        if (!multipleNoteSettingsPanel.activeSelf)
        {
            removeButton.interactable = false;
            copyButton.interactable = false;
        }
    }

    public void EventSetTime(string time)
    {
        if (string.IsNullOrEmpty(time))
        {
            return;
        }

        // The time is rounded to a whole millisecond and then clamped to the range songOffsetMs to
        // maxSongMs.
        float newTime = float.Parse(time, CultureInfo.InvariantCulture).Round();
        newTime = Mathf.Clamp(newTime, timeline.songOffsetMs, maxSongMs);
        selectedSongEvent.time = newTime;
    }

    public void ToggleEventColorPanel(bool state)
    {
        // The angle override toggle is a copy of the color toggle and ends up here too
        if (selectedNote != null)
        {
            OnAngleOverrideToggle(state);
            return;
        }

        selectedSongEvent.colorChange = state;
        // When color change is off, the color group is dimmed to 30 % opacity and stops taking
        // input.
        colorGroup.alpha = state ? 1f : 0.3f;
        colorGroup.interactable = state;
        colorGroup.blocksRaycasts = state;
    }

    public void ToggleEventParticles(bool state)
    {
        selectedSongEvent.particles = state;
        particlesGroup.alpha = state ? 1f : 0.3f;
        particlesGroup.interactable = state;
        particlesGroup.blocksRaycasts = state;
    }

    public void ToggleEventSpecial(bool state)
    {
        selectedSongEvent.specialSection = state;
    }

    public void EventSetColorTransition(string duration)
    {
        // Invalid or empty text leaves the transition time unchanged, because TryParse fails and
        // nothing is written.
        if (!string.IsNullOrEmpty(duration) && float.TryParse(duration, NumberStyles.Float, CultureInfo.CurrentCulture, out float transitionTime))
        {
            selectedSongEvent.colorChangeEvent.transitionTime = transitionTime;
        }
    }

    /// <summary>
    /// Slider overload: it takes a value from 0 to 255 and stores a value from 0 to 1, so 200 gives
    /// about 0.784.
    /// </summary>
    public void EventSetColorR(float value)
    {
        selectedSongEvent.colorChangeEvent.color.r = value / 255f;
    }

    /// <summary>
    /// Input-field overload: the text is parsed with the invariant culture and passed through
    /// Round() before dividing by 255.
    /// </summary>
    public void EventSetColorR(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            selectedSongEvent.colorChangeEvent.color.r = float.Parse(value, CultureInfo.InvariantCulture).Round() / 255f;
        }
    }

    public void EventSetColorG(float value)
    {
        selectedSongEvent.colorChangeEvent.color.g = value / 255f;
    }

    public void EventSetColorG(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            selectedSongEvent.colorChangeEvent.color.g = float.Parse(value, CultureInfo.InvariantCulture).Round() / 255f;
        }
    }

    public void EventSetColorB(float value)
    {
        selectedSongEvent.colorChangeEvent.color.b = value / 255f;
    }

    public void EventSetColorB(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            selectedSongEvent.colorChangeEvent.color.b = float.Parse(value, CultureInfo.InvariantCulture).Round() / 255f;
        }
    }

    public void EventSetParticlesType(int type)
    {
        // The dropdown index selects directly from particleTypes, so the dropdown order must match
        // that list.
        selectedSongEvent.particlesEvent.particles = particleTypes[type];
    }

    public void EventSetParticlesDuration(string duration)
    {
        if (!string.IsNullOrEmpty(duration) && float.TryParse(duration, NumberStyles.Float, CultureInfo.CurrentCulture, out float particlesDuration))
        {
            selectedSongEvent.particlesEvent.duration = particlesDuration;
        }
    }

    public void EventSetOneShot(bool state)
    {
        selectedSongEvent.colorChangeEvent.oneShot = state;
        // Refreshes at once so the hold and transition-back fields appear or hide in the same
        // frame as the toggle.
        UpdateEventUI();
    }

    public void EventSetOneShotDuration(string duration)
    {
        if (!string.IsNullOrEmpty(duration) && float.TryParse(duration, NumberStyles.Float, CultureInfo.CurrentCulture, out float holdDuration))
        {
            selectedSongEvent.colorChangeEvent.holdDuration = holdDuration;
        }
    }

    public void EventSetOneShotTransition(string time)
    {
        if (!string.IsNullOrEmpty(time) && float.TryParse(time, NumberStyles.Float, CultureInfo.CurrentCulture, out float transitionBackTime))
        {
            selectedSongEvent.colorChangeEvent.transitionBackTime = transitionBackTime;
        }
    }

    private static bool IsSelected(GameObject go)
    {
        // Used to skip refreshing fields whose GameObject the EventSystem currently has selected.
        return EventSystem.current.currentSelectedGameObject == go;
    }

    /// <summary>
    /// This is reached through ToggleEventColorPanel while a note is selected. UpdateNoteUI shows
    /// "Default" whenever the override is off.
    /// </summary>
    private void OnAngleOverrideToggle(bool value)
    {
        selectedNote.overrideAngle = value;
        noteAngleField.enabled = value;
    }

    private void OnCustomNoteAngle(string value)
    {
        selectedNote.newAngle = ClassExtensions.ParseAsFloat(value);
    }
}
