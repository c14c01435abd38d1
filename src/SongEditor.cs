/*
 * Drives the song editor scene on top of the TimeManager's song. On enable it copies the song's
 * offset, length, BPM, metadata and difficulty into editable fields, loads notes and events into
 * the NoteTimeline, and paints a waveform once the clip's audio data has loaded. Each frame the
 * slider and timer follow playback while the source plays. Input callbacks scroll by snap steps,
 * zoom, change the snap divisor, toggle pause and save. Offset exists in milliseconds
 * (songOffsetMs) and seconds (songOffset), and the slider value is a 0–1 fraction of songLength
 * that excludes the offset.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Sirenix.Utilities;
using Debug = UnityEngine.Debug;
using Gradient = UnityEngine.Gradient;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SongEditor : MonoBehaviour
{
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private SongEditorUI ui;
    [SerializeField] private TimingPointManager timingPointManager;
    [SerializeField] private SongEditorModeManager modeManager;
    [SerializeField] private TMP_InputField[] mapSetupInputFields;

    [Header("Playing music")]
    [SerializeField] private Slider songSlider;
    [SerializeField] private TextMeshProUGUI songTimer;


    [Header("Timeline")]
    [SerializeField] private NoteTimeline noteTimeline;
    /// <summary>
    /// Evaluated with each column's amplitude to colour the waveform bars.
    /// </summary>
    [SerializeField, GradientUsage(true)] private Gradient waveFormColor;
    [SerializeField] private RawImage waveFormImage;
    [Header("WaveForm")]
    [SerializeField] private float waveFormSaturation = 1f;
    /// <summary>
    /// Size of the generated waveform texture in pixels; one column per reduced sample.
    /// </summary>
    [SerializeField] private int waveFormWidth = 1024;
    [SerializeField] private int waveFormHeight = 128;
    /// <summary>
    /// UI width the waveform is shown at, used by SetTimelinePos to turn milliseconds into a
    /// position shift.
    /// </summary>
    [SerializeField] private float waveFormImageWidth = 1880f;

    [Header("Saving")]
    public DifficultySettings difficultySettings;

    [SerializeField] private CanvasGroup savePrompt;
    [SerializeField] private AutoTween savePromptFadeOutTween;
    [SerializeField] private float savePromptAlpha = 0.2f;

    public Song song => timeManager.song;

    [Space]
    public float songLength;
    private float songOffset => songOffsetMs * 0.001f;
    public int songOffsetMs;
    public float bpm;
    #region Public
    /// <summary>
    /// Seconds per snap step; for example, 120 BPM with a divisor of 4 gives 60 / 120 / 4 = 0.125
    /// s.
    /// </summary>
    public float TimePerBeat => 60 / CurrentBpm / noteTimeline.beatSnapDivisor;

    private float CurrentBpm
    {
        get
        {
            // Falls back to the song-wide bpm when there is no current timing point or its bpm is
            // zero.
            var currentBpm = timingPointManager.currentTimingPoint?.bpm ?? bpm;
            if (currentBpm != 0) return currentBpm;
            return bpm;
        }
    }
    public MetaData currentMetaData;
    /// <summary>
    /// Slider time clamped to [0, songLength], shifted by the offset into audio time.
    /// </summary>
    public float TimelineTime => Mathf.Max(0, Mathf.Min(songLength, songSlider.value * songLength)) + songOffset;
    /// <summary>
    /// Audio time minus the offset; UpdateUI adds the offset back for display.
    /// </summary>
    public float ManagerTime => (float)timeManager.GetCurrentAudioTime() - songOffset;
    public bool IsPaused => timeManager.IsPaused;
    /// <summary>
    /// The editor's own pause flag. Pause() and UnPause() leave it unchanged, so callers such as
    /// SpacebarPause and SnapToTime set it themselves.
    /// </summary>
    public bool paused;
    /// <summary>
    /// SaveSong aborts only when this returns false; with no handler the check passes.
    /// </summary>
    public Func<bool> OnSaveCheck;
    public event Action OnUnPause;
    public event Action OnCustomSongSaved;

    [Serializable]
    public struct MetaData
    {
        public string DisplayName;
        public string Artist;
        public Sprite Thumbnail;
        public string DifficultyName;
        public float PreviewTimeSeconds;
        public Color PreviewColor;

        public MetaData(string displayName, string artist, Sprite thumbnail, string difficultyName, float previewTimeSeconds, Color previewColor)
        {
            DisplayName = displayName;
            Artist = artist;
            Thumbnail = thumbnail;
            DifficultyName = difficultyName;
            PreviewTimeSeconds = previewTimeSeconds;
            PreviewColor = previewColor;
        }

        /// <summary>
        /// Writes the six editable metadata fields onto the song, so the saved asset takes its
        /// metadata from here rather than from the song's own values.
        /// </summary>
        public void Unpack(ref Song song)
        {
            song.DisplayName = DisplayName;
            song.Artist = Artist;
            song.Thumbnail = Thumbnail;
            song.DifficultyName = DifficultyName;
            song.PreviewTimeSeconds = PreviewTimeSeconds;
            song.PreviewColor = PreviewColor;
        }
    }
    #endregion

    private TextMeshProUGUI savePromptText;
    /// <summary>
    /// Cleared when playback stops, and set again one DSP update period after playback starts,
    /// through WaitUtils.Wait.
    /// </summary>
    private bool canUpdateSlider = true;

    private void Awake()
    {
        savePromptText = savePrompt.GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        // These fields must be filled before SetTimeline, which reads songLength, songOffset and
        // bpm.
        songOffsetMs = song.firstBeatOffsetInMs;
        songLength = song.clip.length;
        bpm = song.bpm;
        
        currentMetaData = new MetaData(song.DisplayName, song.Artist, song.Thumbnail, song.DifficultyName, song.PreviewTimeSeconds, song.PreviewColor);
        
        LoadDifficultySettings();

        // The waveform and its position are set only after the clip loads, while the timeline
        // below is built right away.
        StartCoroutine(WaitForClip(song.clip));


        SetTimeline();

        songSlider.value = 0;
        timeManager.OnStartPlaying += () =>
        {
            OnUnPause?.Invoke();
            WaitUtils.Wait(timeManager.DspUpdatePeriod, false, () =>
            {
                canUpdateSlider = true;
            });
        };
        timeManager.OnStopPlaying += () =>
        {
            canUpdateSlider = false;
        };

        ui.TogglePauseButtons(false);
        // The editor opens paused, with the pause buttons shown.
        Pause();
        paused = true;
    }

    private void SetTimeline()
    {
        noteTimeline.songLength = songLength;
        noteTimeline.songOffset = songOffset;
        // Bar layout uses the song-wide bpm, not timing points.
        noteTimeline.UpdateTimeline(bpm);

        LoadTimeline();
    }
    
    public void LoadTimeline()
    {
        noteTimeline.LoadSongNotes(song);
        
        noteTimeline.LoadEvents(song);
    }

    public void LoadDifficultySettings()
    {
        difficultySettings.rotationSpeed = song.difficultySettings.rotationSpeed;
        difficultySettings.noteAppearTime = song.difficultySettings.noteAppearTime;
        difficultySettings.healthDrainPerSecond = song.difficultySettings.healthDrainPerSecond;
    }

    private void Update()
    {
        UpdateUI();
        noteTimeline.UpdatePosition(songSlider.value);
        // Cached each frame for ScrollSnap, which runs from an input callback.
        isMouseOverUI = EventSystem.current.IsPointerOverGameObject();
    }

    private IEnumerator WaitForClip(AudioClip audio)
    {
        audio.LoadAudioData();
        // Polled once per frame until the clip's data reports Loaded.
        while (audio.loadState != AudioDataLoadState.Loaded)
        {
            yield return null;
        }

        SetTimelinePos();

        waveFormImage.texture = PaintWaveformSpectrum(audio, waveFormSaturation, waveFormWidth, waveFormHeight,
            waveFormColor);
    }

    private int waveFormOffsetMs;

    /// <summary>
    /// Moves the image by the change since the last applied offset, so repeated calls don't add up.
    /// With a width of 1880 and a 188 s song, one millisecond is 0.01 units, so changing the offset
    /// from 0 to 500 ms moves it −5.
    /// </summary>
    private void SetTimelinePos()
    {
        var displayLength = waveFormImageWidth / songLength / 1000;
        var deltaPos = -(songOffsetMs - waveFormOffsetMs) * displayLength;
        waveFormOffsetMs = songOffsetMs;

        waveFormImage.rectTransform.anchoredPosition = new Vector2(waveFormImage.rectTransform.anchoredPosition.x + deltaPos, waveFormImage.rectTransform.anchoredPosition.y);
    }

    private Texture2D PaintWaveformSpectrum(AudioClip audio, float saturation, int width, int height, Gradient col)
    {
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
        float[] waveform = new float[audio.samples * audio.channels];
        float[] samples = new float[width];
        audio.GetData(waveform, 0);
        // Takes every packSize-th raw interleaved value without averaging. The +1 keeps the count
        // at or below width; for example, 1,000,000 values at width 1024 give packSize 977, which
        // yields 1024 samples. Slots left unfilled stay 0.
        int packSize = (waveform.Length / width) + 1;
        int sampleIndex = 0;
        for (int i = 0; i < waveform.Length; i += packSize)
        {
            samples[sampleIndex] = Mathf.Abs(waveform[i]) * saturation;
            sampleIndex++;
        }

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Fills the whole texture with transparent pixels before the bars are drawn.
                tex.SetPixel(x, y, Color.clear);
            }
        }

        for (int x = 0; x < samples.Length; x++)
        {
            // Each column is drawn mirrored above and below the vertical centre, up to 0.75 ×
            // height per side, and coloured by its amplitude.
            for (int y = 0; y <= samples[x] * (height * 0.75f); y++)
            {
                tex.SetPixel(x, (height / 2) + y, col.Evaluate(samples[x]));
                tex.SetPixel(x, (height / 2) - y, col.Evaluate(samples[x]));
            }
        }

        // Apply uploads the SetPixel changes to the GPU; without it the texture would not show
        // them.
        tex.Apply();

        return tex;
    }

    private void UpdateUI()
    {
        // While paused, the time comes from the slider; while the source plays, it comes from
        // ManagerTime.
        var time = songSlider.value * songLength;
        if (timeManager.IsSourcePlaying)
        {
            var managerTime = ManagerTime;
            time = managerTime;
            if (canUpdateSlider)
            {
                var sliderTime = Mathf.Clamp01(managerTime / songLength);
                songSlider.value = sliderTime;
            }
        }

        time += songOffset;
        songTimer.text = ClassExtensions.ToTime(time, "00:00.000");
    }

    /// <summary>
    /// Distance from the current timing point to the nearest point on the global beat grid. For
    /// example, a point at 1.05 s with 0.125 s steps snaps to 1.0, giving −0.05, which ScrollSnap
    /// subtracts to line the grid up with the timing point.
    /// </summary>
    private float TimingPointSnapOffset()
    {
        if (timingPointManager.currentTimingPoint == null) return 0;

        var time = timingPointManager.currentTimingPoint.timeInSec;

        return Snap(time, TimePerBeat) - time;
    }

    public float SnapTime(float time)
    {
        return Snap(time, TimePerBeat);
    }

    private static float Snap(float value, float snapSize)
    {
        return Mathf.Round(value / snapSize) * snapSize;
    }

    private bool isMouseOverUI;

    /// <summary>
    /// Ctrl zooms, Alt changes the snap divisor within 1–16, and otherwise the view moves one snap
    /// step. Positive scroll y moves back in time because dir is negated.
    /// </summary>
    public void ScrollSnap(InputAction.CallbackContext ctx)
    {
        if (!ctx.performed) return;
        
        if (modeManager.currentEditorMode == SongEditorModeManager.EditorMode.CustomEvents && isMouseOverUI) return;
        
        var dir = Mathf.Sign(ctx.ReadValue<Vector2>().y);

        if (EditorFunctionButtons.CtrlPressed)
        {
            noteTimeline.AddZoom(dir);
            return;
        }

        if (EditorFunctionButtons.AltPressed)
        {
            noteTimeline.beatSnapDivisor += (int)dir;
            noteTimeline.beatSnapDivisor = Mathf.Clamp(noteTimeline.beatSnapDivisor, 1, 16);
            return;
        }


        var currentTime = songSlider.value * songLength;

        // Stepping always leaves playback paused.
        if (!paused)
        {
            
            timeManager.Pause();
            paused = true;
            Pause();
        }

        float newTime;
        if (timingPointManager.currentTimingPoint != null)
        {
            // The offset is added before snapping and removed afterwards, so the grid is laid over
            // audio time, then shifted by the timing point's own misalignment.
            newTime = SnapTime(currentTime + (-1 * dir) * TimePerBeat + songOffset) - songOffset -
                      TimingPointSnapOffset();
        }
        else
        {
            newTime = SnapTime(currentTime + (-1 * dir) * TimePerBeat);
        }

        songSlider.value = Mathf.Clamp01(newTime / songLength);
        // SetStartTime receives audio time divided by pitch.
        timeManager.SetStartTime((newTime + songOffset) / timeManager.SongPitch);
    }

    public void SpacebarPause(InputAction.CallbackContext ctx)
    {
        // Acts only in the started phase, and is ignored while a map setup field has focus.
        if (!ctx.started || IsEditingMapInfo()) return;
        
        if (paused) UnPause();
        else Pause();

        paused = !paused;
    }

    private bool IsEditingMapInfo()
    {
        return mapSetupInputFields.Any(field => field.isFocused);
    }

    public void SliderLetGo()
    {
        var time = songSlider.value * songLength;
        // Caps the resume point at 0.1 s before songLength − songOffset.
        time = Mathf.Min(songLength - songOffset - 0.1f, time);
        if (!paused)
        {
            timeManager.SetStartTime((time + songOffset) / timeManager.SongPitch);
            timeManager.Unpause();
            ui.TogglePauseButtons(false);
        }
        else
        {
            timeManager.SetStartTime((time + songOffset) / timeManager.SongPitch);
        }
    }

    public void SnapToTime(float time)
    {
        if (!paused)
        {
            Pause();
            paused = true;
        }
        // Here time is audio time including the offset, so the slider gets time minus the offset.
        time = Mathf.Clamp(time, songOffset, songLength - songOffset - 0.1f);
        songSlider.value = Mathf.Clamp01((time - songOffset) / songLength);
        timeManager.SetStartTime(time / timeManager.SongPitch);
    }

    /// <summary>
    /// Pauses the audio but leaves paused false, so SliderLetGo resumes playback after dragging.
    /// </summary>
    public void SliderClick()
    {
        if (!paused)
        {
            Pause();
        }
    }

    public void Pause()
    {
        timeManager.Pause();
        ui.TogglePauseButtons(true);
    }

    /// <summary>
    /// Pitch at the last UnPause. UnPause multiplies sourceStartTime by it before dividing by the
    /// current pitch; for example, 20 with lastPitch 0.5 gives 10, and at pitch 2 the start time
    /// passed is 5.
    /// </summary>
    public float lastPitch = 1;
    public void UnPause()
    {
        // Lower bound is the offset or 0, whichever is larger, and the upper bound is songLength.
        var time = Math.Max(Mathf.Max(songOffset, 0), Math.Min(songLength, timeManager.sourceStartTime * lastPitch));
        timeManager.SetStartTime(time / timeManager.SongPitch);
        lastPitch = timeManager.SongPitch;
        timeManager.Unpause();
        ui.TogglePauseButtons(false);
    }

    /// <summary>
    /// Unlike UnPause, this clamps before scaling by lastPitch and does not update lastPitch.
    /// </summary>
    public void PitchShiftedUnPause(float pitch)
    {
        var time = Math.Max(0, Math.Min(songLength, timeManager.sourceStartTime)) * lastPitch;
        timeManager.SetStartTime(time / pitch);
        timeManager.Unpause();
        ui.TogglePauseButtons(false);
    }

    public void Stop()
    {
        Pause();
        ui.TogglePauseButtons(true);
        // Zero here is audio time zero, not the offset. The paused field is left as it was.
        timeManager.SetStartTime(0);
        songSlider.value = 0;
    }

    /// <summary>
    /// Shifts every note, event and timing point by the change in offset; for example, going from
    /// 100 to 150 ms adds 50 to each. Timing points are changed directly on the song asset.
    /// </summary>
    public void ChangeOffsetAndBpm(int newOffset, float newBpm)
    {
        var offsetAdjust = newOffset - songOffsetMs;
        foreach (var note in noteTimeline.notes)
        {
            note.time += offsetAdjust;
        }

        foreach (var songEvent in noteTimeline.songEvents)
        {
            songEvent.time += offsetAdjust;
        }

        foreach (var timingPoint in song.timingPoints)
        {
            timingPoint.time += offsetAdjust;
        }

        songOffsetMs = newOffset;

        // Assumes four beats per bar; for example, a 180 s song at 120 BPM gives 3 × 30 = 90 bars.
        var newTotalBarCount = songLength / 60 * (newBpm / 4);
        noteTimeline.totalBarCount = newTotalBarCount;
        noteTimeline.barCount = Mathf.CeilToInt(newTotalBarCount);
        noteTimeline.songLength = songLength;
        noteTimeline.songOffset = songOffset;
        bpm = newBpm;

        SetTimelinePos();
    }

    public void SaveShortcut(InputAction.CallbackContext ctx)
    {
        if (!ctx.started || IsEditingMapInfo()) return;

        // Saves only while Ctrl is held.
        if (!EditorFunctionButtons.CtrlPressed) return;

        SaveSong();
    }

    public void SaveSongButton()
    {
        SaveSong();
    }

    [ContextMenu("SaveSong")]
    public bool SaveSong()
    {
        
        if (currentMetaData.DisplayName.IsNullOrWhitespace() ||
            currentMetaData.Artist.IsNullOrWhitespace() ||
            currentMetaData.DifficultyName.IsNullOrWhitespace())
        {
            SaveErrorPrompt("Display Name / Artist Name / Difficulty Name can't be empty!");
            return false;
        }
        
        if (noteTimeline.notes.Count <= 0)
        {
            SaveErrorPrompt("Map has no notes!");
            return false;
        }
        
        // Comparing with false lets a missing handler (null) pass.
        if (OnSaveCheck?.Invoke() == false)
        {
            return false;
        }

        SavePrompt("Saved");
        savePromptText.text = "Saved";

        var isSongCustom = song is CustomSong;

        // A CustomSong is written in place. Any other Song is first copied into a new instance, so
        // the writes below don't touch the original asset.
        var saveSong = isSongCustom ? song : ScriptableObject.CreateInstance<Song>();
        if(!isSongCustom) saveSong = CopySO(song, saveSong);
        saveSong.name = currentMetaData.DisplayName;

        // Difficulty.
        var difficultySettings = new DifficultySettings()
        {
                noteAppearTime = this.difficultySettings.noteAppearTime, rotationSpeed = this.difficultySettings.rotationSpeed, healthDrainPerSecond = this.difficultySettings.healthDrainPerSecond
        };
        saveSong.difficultySettings = difficultySettings;

        saveSong.clip = song.clip;
        saveSong.firstBeatOffsetInMs = songOffsetMs;
        
        currentMetaData.Unpack(ref saveSong);

        saveSong.bpm = bpm;

        var leftNotes = new System.Collections.Generic.List<Note>();
        var rightNotes = new System.Collections.Generic.List<Note>();
        // Notes are written sorted by time and split by side, and only time, type and the angle
        // override are carried over.
        foreach (var note in noteTimeline.notes.OrderBy(note => note.time))
        {
            var newNote = new Note()
            {
                time = note.time,
                type = note.type
            };
            
            // The override flag is always copied, but the angle only when overriding.
            newNote.SetOverrideAngle(note.overrideAngle);
            if(note.overrideAngle)
                newNote.SetNewAngle(note.newAngle);
            
            if (note.side == NoteSide.Left)
            {
                leftNotes.Add(newNote);
                continue;
            }

            rightNotes.Add(newNote);
        }

        saveSong.rightDiscNotes = rightNotes.ToArray();
        saveSong.leftDiscNotes = leftNotes.ToArray();

        var songEvents = new System.Collections.Generic.List<SongEvent>();
        foreach (var songEvent in noteTimeline.songEvents.OrderBy(songEvent => songEvent.time))
        {
            // Events without particles get an empty TimedParticles, and particle events with no
            // particles asset get the "SprinklesParticles" one.
            var particlesEvent = songEvent.particles ? songEvent.particlesEvent : new TimedParticles();
            if (songEvent.particles && particlesEvent.particles == null)
            {
                particlesEvent.particles = ParticlesLoader.GetParticles("SprinklesParticles");
            }
            
            songEvents.Add(new SongEvent()
            {
                time = songEvent.time,
                colorChange = songEvent.colorChange,
                colorChangeEvent = songEvent.colorChangeEvent,
                particles = songEvent.particles,
                particlesEvent = particlesEvent,
                specialSection = songEvent.specialSection
            });
        }

        saveSong.songEvents = songEvents.ToArray();


        CustomGameMode.skip = false;
        CustomGameMode.practice = false;
        
        // These derived calculations run after the note and event arrays have been assigned.
        saveSong.CalculateNoteAngles();

        saveSong.CalculateSpecialSectionTimings();

       
        saveSong.CreateBreaks();
        
        // Only a CustomSong is persisted, through SaveFromEditor, after OnCustomSongSaved fires.
        if (isSongCustom)
        {
            OnCustomSongSaved?.Invoke();
            ((CustomSong)saveSong).SaveFromEditor();
            return true;
        }

        return true;
    }

    public void SaveErrorPrompt(string message)
    {
        SavePrompt($"<color=red>{message}</color>");
    }

    /// <summary>
    /// Sets the prompt's alpha, then tweens it to 0 over the tween's time.
    /// </summary>
    private void SavePrompt(string message)
    {
        savePrompt.alpha = savePromptAlpha;
        savePromptFadeOutTween.Play(savePrompt.LeanAlpha(0, savePromptFadeOutTween.time));
        savePromptText.text = message;
    }

    /// <summary>
    /// Uses reflection to copy public instance fields and every writable public property except
    /// name. Reference values are copied as references, so the two objects share them.
    /// </summary>
    private T CopySO<T>(T original, T destination) where T : ScriptableObject
    {
        var type = original.GetType();

        var fields = type.GetFields();
        foreach (var info in fields)
        {
            if (!info.IsStatic)
                info.SetValue(destination, info.GetValue(original));
        }

        var properties = type.GetProperties();
        foreach (var property in properties)
        {
            if (property.CanWrite && property.Name != "name")
                property.SetValue(destination, property.GetValue(original));
        }
        return destination;
    }

    public void GoBackToMenu()
    {
        TransitionManager.instance.LoadScene(1);
    }

    /// <summary>
    /// Sets the playtest flag before saving. The cast assumes the song is a CustomSong and throws
    /// InvalidCastException otherwise.
    /// </summary>
    public void PlaytestMap()
    {
        CustomGameMode.playtest = true;
        if (!SaveSong()) return;
        var customSong = (CustomSong)song;
        customSong.GetCurrentDifficulty().LoadToSong(customSong);
        customSong.LoadSpecialEvents();
        SongLoader.songToLoad = song;
        TransitionManager.instance.LoadScene(4);
    }

    private void OnDisable()
    {
        // Recursively deletes the CustomSongs/temp folder under persistentDataPath when the editor
        // is disabled.
        var tempPath = Path.Combine(Application.persistentDataPath, "CustomSongs", "temp");
        if (Directory.Exists(tempPath))
            Directory.Delete(tempPath, true);
    }
}
