// The map editor (build index 3): the map loader, the song clock, the note timeline, the mode tabs
// (notes and events, timing, setup), the panels of each mode, playback and save; and the play-test
// (build index 4): the play scene with GameEnd in play-test mode, which goes back to the editor.
using System.Collections.Generic;
using System.Linq;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Example.Scenes.MenuScene;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>What scene 3 holds once built: what the later parts of the editor need.</summary>
        public class EditorScene
        {
            /// <summary>
            /// Outside the root, so it runs while the editor is still inactive.
            /// </summary>
            public EditorMapLoader loader;
            /// <summary>The editor's root (TimeManager, AudioSource, PlayerInput): inactive until the map is loaded.</summary>
            public GameObject root;
            public TimeManager time;
            public SongEditor editor;
            public SongEditorUI ui;
            public NoteTimeline timeline;
            public TimingPointManager timingPoints;
            public TimingPointSettings timingSettings;
            public SongEditorModeManager modes;
            public Metronome metronome;
            public EditorSetupUI setup;
            public EditorSongSettingsUI songSettings;
            public EditorDifficultyPanel difficulties;
            public EditorPreviewImage cover;
            public EditorTimeScaleUI timeScale;
            public EditorUndoRedoUI undoRedo;
            public Camera camera;
            public EventSystem eventSystem;
            /// <summary>The editor canvas (under root); the panels of each mode and the tabs are under it.</summary>
            public Transform canvas, tabs, mainPanel, timingPanel, setupPanel;
            /// <summary>The custom events tab (its objects are the mode manager's customEventsObjects).</summary>
            public Button customEventsTab;
            /// <summary>
            /// Set by BuildEditorTopBar; the editor, the preview cursors and the host's slide
            /// command all use this one slider.
            /// </summary>
            public Slider songSlider;
            /// <summary>
            /// The top bar's playback speed dropdown; options 0 to 3 are 0.25x to 1x.
            /// </summary>
            public TMP_Dropdown speed;
            /// <summary>The editor's input ("Editor" map); add actions with input.actions.FindActionMap("Editor").AddAction(Action(name)) and input.Bind.</summary>
            public PlayerInput input;
            /// <summary>The special events mode and the Workshop upload panel (Scenes.EditorEvents.cs).</summary>
            public EditorCustomEvents customEvents;
            public EditorWorkshopUploadPanel workshop;
        }

        /// <summary>
        /// The most recent editor built by EditorScene3; each new build replaces it.
        /// </summary>
        public static EditorScene Editor;

        /// <summary>Special events panels and the Workshop upload (added by their part of the editor).</summary>
        static partial void BuildEditorCustomEvents(EditorScene editor);

        /// <summary>
        /// Scene 3's builder. BuildEditorCustomEvents is a partial method, so if no part of Scenes
        /// implements it, C# removes the call and the editor is built without its special events
        /// and upload panels.
        /// </summary>
        static void EditorScene3()
        {
            Editor = BuildEditor();
            BuildEditorCustomEvents(Editor);
        }

        /// <summary>
        /// Scene 4 reuses the play scene's builder with true and stores the result in Play,
        /// replacing whatever an earlier play scene left there.
        /// </summary>
        static void PlaytestScene4() => Play = BuildPlay(true);

        static EditorScene BuildEditor()
        {
            var s = new EditorScene();
            TransitionManagerIfMissing();

            // Tagged MainCamera so that Camera.main finds it; TimelineText and the host's point
            // command both read it. It is orthographic and sits ten units back from the z = 0
            // plane where the timeline and preview discs are placed.
            s.camera = Add<Camera>("Main Camera");
            s.camera.tag = "MainCamera";
            s.camera.orthographic = true;
            s.camera.transform.position = new Vector3(0, 0, -10);
            // The host's click, slide and point commands go through EventSystem.current, and this
            // becomes the current one once it is enabled.
            s.eventSystem = Add<EventSystem>("EventSystem");

            // the loader, with the custom cursor it turns off
            Transform cursorCanvas = Obj("CursorCanvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            var cursor = Add<CustomCursor>("Cursor", cursorCanvas);
            GameObject loaderObject = Obj("MapLoader", null, typeof(RectTransform));
            GameObject error = AddText(loaderObject.transform, "Error", "Couldn't load the map").gameObject;
            // Hidden from the start; the loader holds it as its error object.
            error.SetActive(false);

            // the editor: inactive until the loader hands it the map
            s.root = Obj("SongEditor");
            // While the root is inactive, Awake of the components added under it is held back
            // until activation. Every field set in the rest of this method is therefore in place
            // when they first run.
            s.root.SetActive(false);
            // The one AudioSource is shared: the TimeManager gets it here, and BuildEditorTopBar
            // hands it to the speed control as its music source.
            var source = s.root.AddComponent<AudioSource>();
            s.time = s.root.AddComponent<TimeManager>().Set("source", source);
            s.time.playOnAwake = false;
            // The loader is handed the TimeManager, the cursor and the hidden error text.
            s.loader = loaderObject.AddComponent<EditorMapLoader>().Set("cursor", cursor).Set("timeManager", s.time).Set("errorGameobject", error);
            // BuildEditorInput fetches this component from the root with GetComponent to bind
            // ctrl, shift and alt, so it has to exist before that call.
            s.root.AddComponent<EditorFunctionButtons>();

            // The timing point manager is made before the SongEditor, so its songEditor link is
            // filled in a few lines down, once the editor exists.
            s.timingPoints = Add<TimingPointManager>("TimingPoints", s.root.transform).Set("timeManager", s.time);
            s.timeline = Add<NoteTimeline>("Timeline", s.root.transform);
            s.timeline.transform.position = new Vector3(0, -3, 0);
            s.modes = Add<SongEditorModeManager>("Modes", s.root.transform);
            s.editor = Add<SongEditor>("Editor", s.root.transform);
            s.timingPoints.Set("songEditor", s.editor);
            // The two metronome sounds are 10 ms clips from Sfx.
            s.metronome = Add<Metronome>("Metronome", s.root.transform).Set("songEditor", s.editor).Set("timeManager", s.time)
                .Set("timingPointManager", s.timingPoints)
                .Set("metronomeHigh", Sfx("MetronomeHigh")).Set("metronomeLow", Sfx("MetronomeLow"));

            // the canvas: the top bar first (its speed dropdown is the first dropdown the UI finds)
            s.canvas = Obj("Canvas", s.root.transform, typeof(RectTransform), typeof(Canvas)).transform;
            s.ui = s.canvas.gameObject.AddComponent<SongEditorUI>();
            // This must run after the timeline and editor exist, because it wires undo and redo to
            // the timeline and the bar's buttons to the editor. It must also run before everything
            // below, because it sets s.songSlider, s.speed and s.tabs, which the wiring and the
            // mode tabs read.
            BuildEditorTopBar(s, source);
            // The three mode panels are made in this order (Notes, Timing, Setup), and each is
            // then filled by its own builder.
            s.mainPanel = AddRect(s.canvas, "Notes");
            s.timingPanel = AddRect(s.canvas, "Timing");
            s.setupPanel = AddRect(s.canvas, "Setup");
            BuildEditorNotePanels(s);
            BuildEditorTimingPanel(s);
            BuildEditorSetupPanel(s);
            // The panels are built while active, and then timing and setup are hidden, leaving
            // Notes as the one shown.
            s.timingPanel.gameObject.SetActive(false);
            s.setupPanel.gameObject.SetActive(false);

            // An invisible prompt (alpha 0) with a text; the editor gets its CanvasGroup, a 2 s
            // fade-out tween and a shown alpha of 1.
            var savePrompt = Obj("SavePrompt", s.canvas, typeof(RectTransform), typeof(CanvasGroup));
            savePrompt.AddComponent<TextMeshProUGUI>();
            savePrompt.GetComponent<CanvasGroup>().alpha = 0;

            var waveformImage = Obj("Waveform", s.canvas, typeof(RectTransform)).AddComponent<RawImage>();
            // songSlider here is the one BuildEditorTopBar created.
            s.editor.Set("timeManager", s.time).Set("ui", s.ui).Set("timingPointManager", s.timingPoints).Set("modeManager", s.modes)
                .Set("noteTimeline", s.timeline).Set("songSlider", s.songSlider).Set("waveFormColor", new Gradient())
                .Set("waveFormImage", waveformImage).Set("savePrompt", savePrompt.GetComponent<CanvasGroup>())
                .Set("savePromptFadeOutTween", new AutoTween { time = 2f }).Set("savePromptAlpha", 1f).Views();
            s.editor.difficultySettings = new DifficultySettings();
            // Passing true to GetComponentsInChildren includes inactive objects. The setup panel
            // has just been hidden, so without it no fields would be found. The call must also
            // follow BuildEditorSetupPanel.
            s.editor.Set("mapSetupInputFields", s.setupPanel.GetComponentsInChildren<TMP_InputField>(true));

            // The note hitsound is 441 samples at 44100 Hz, a 10 ms clip.
            s.timeline.Set("ui", s.ui).Set("songEditor", s.editor).Set("modeManager", s.modes).Set("timingPointManager", s.timingPoints)
                .Set("noteHitsound", AudioClip.Create("Hitsound", 441, 1, 44100, false)).Set("barLineLength", 1f).Set("beatLineLength", 0.25f)
                .Set("middleLineLength", 3f).Set("eventRadius", 0.2f).Set("timingPointHeight", 3f).Views();
            // barWidth is world units per bar; TimelineText divides by totalBarCount × barWidth to
            // turn the visible width into seconds.
            s.timeline.minMaxZoom = new Vector2(2, 51);
            s.timeline.barWidth = 10;

            Add<TimelineWaveform>("TimelineWaveform", s.root.transform).Set("songEditor", s.editor).Set("modeManager", s.modes)
                .Set("timeline", s.timeline).Set("waveformImage", Obj("Image", waveformImage.transform, typeof(RectTransform)).AddComponent<RawImage>())
                .Set("height", 2f).Set("waveFormColor", Color.white);
            Add<EditorTimelineSections>("TimelineSections", s.root.transform).Set("timeline", s.timeline).Set("songEditor", s.editor).Set("height", 0.5f);
            // The star and the indicator (its CanvasGroup and ScaleTween) are handed to
            // EditorSpecialSectionIndicator, which turns the star at 90 per second.
            Transform star = Obj("Star", s.canvas).transform;
            GameObject indicator = Obj("SpecialSection", s.canvas, typeof(RectTransform), typeof(CanvasGroup), typeof(ScaleTween));
            AddText(indicator.transform, "Label", "Special section");
            Add<EditorSpecialSectionIndicator>("SpecialSectionIndicator", s.root.transform).Set("timeManager", s.time).Set("timeline", s.timeline)
                .Set("indicatorScaleTween", indicator.GetComponent<ScaleTween>()).Set("indicatorGroup", indicator.GetComponent<CanvasGroup>())
                .Set("star", star).Set("starRotationSpeed", 90f);

            // the preview discs: the notes of each side coming round as they will in play
            foreach (bool right in new[] { true, false })
            {
                // The right disc is built first, at x = 5, and the left one at x = -5; both are at
                // y = 2. The rotation pivot is a child of the disc, and the cursor hangs under the
                // pivot.
                Transform disc = Obj(right ? "RightPreview" : "LeftPreview", s.root.transform).transform;
                disc.position = new Vector3(right ? 5 : -5, 2, 0);
                Transform pivot = Obj("Pivot", disc).transform;
                disc.gameObject.AddComponent<EditorPreviewDisc>().Set("songEditor", s.editor).Set("timeManager", s.time).Set("timeline", s.timeline)
                    .Set("rotationPivot", pivot).Set("rightSide", right).Set("noteRadius", 0.2f).Set("clickRadius", 0.3f).Set("noteDistance", 1.5f);
                // EditorCursorRotator reads s.songSlider, which BuildEditorTopBar has already set.
                Obj("Cursor", pivot).AddComponent<EditorCursorRotator>().Set("songSlider", s.songSlider).Set("timeManager", s.time);
            }
            // TimelineText's fields are public, so they are assigned directly. Its text is a
            // canvas child named Timeline, and that is what show prints.
            var view = Obj("TimelineView", s.root.transform).AddComponent<TimelineText>();
            view.timeline = s.timeline; view.editor = s.editor; view.text = AddText(s.canvas, "Timeline", "");
            // EditorBackgroundColor goes on the camera and is given the editor and the timeline.
            s.camera.gameObject.AddComponent<EditorBackgroundColor>().Set("songEditor", s.editor).Set("timeline", s.timeline);

            // the mode tabs
            s.modes.Set("mainObjects", new[] { s.mainPanel.gameObject }).Set("timingObjects", new[] { s.timingPanel.gameObject })
                .Set("setupObjects", new[] { s.setupPanel.gameObject }).Set("customEventsObjects", new GameObject[0])
                .Set("indicator", Obj("TabIndicator", s.tabs, typeof(RectTransform)).transform).Set("indicatorMoveTween", new AutoTween());
            s.modes.Set("mainButton", AddButton(s.tabs, "NotesTab", "Notes", s.modes.ChangeToMain).transform)
                .Set("timingButton", AddButton(s.tabs, "TimingTab", "Timing", s.modes.ChangeToTiming).transform)
                .Set("setupButton", AddButton(s.tabs, "SetupTab", "Setup", s.modes.ChangeToSetup).transform);
            // Kept in s.customEventsTab so the special events part can reach this button.
            s.customEventsTab = AddButton(s.tabs, "CustomEventsTab", "Special events", s.modes.ChangeToCustomEvents);
            s.modes.Set("customEventsButton", s.customEventsTab.transform);
            // Each tab child is spread 200 units apart in child order, starting with the
            // TabIndicator at x 0. Traced through: NotesTab 200, TimingTab 400, SetupTab 600,
            // CustomEventsTab 800.
            for (int i = 0; i < s.tabs.childCount; i++) s.tabs.GetChild(i).localPosition = new Vector3(i * 200, 0, 0);

            // Input comes last because it binds to the timeline, the editor and the root's
            // EditorFunctionButtons.
            BuildEditorInput(s);
            return s;
        }

        /// <summary>
        /// The host's text for what the timeline draws (Shapes draws nothing here): the notes, events and
        /// timing points in view around the playhead, so that show prints them.
        /// </summary>
        public class TimelineText : MonoBehaviour
        {
            public NoteTimeline timeline;
            public SongEditor editor;
            public TextMeshProUGUI text;

            void LateUpdate()
            {
                // now is the playhead in seconds. halfView is half the camera's visible width in
                // world units, since orthographicSize is half the height and aspect is width over
                // height.
                float now = editor.TimelineTime, halfView = Camera.main.orthographicSize * Camera.main.aspect;
                // This gives the seconds visible on each side of the playhead: the song's length
                // scaled by the half view over the whole song's world width. The Max call keeps a
                // zero width from dividing by zero. Example: a 120 s song over 60 bars of width 10
                // spans 600 units; halfView 5 × 16/9 ≈ 8.89 gives about 1.78 s.
                float seconds = timeline.songLength * halfView / Mathf.Max(0.001f, timeline.totalBarCount * timeline.barWidth);
                // Note and event times are in milliseconds, hence the 0.001.
                bool InView(float ms) => Mathf.Abs(ms * 0.001f - now) <= seconds;
                // Lists one side's notes in view, sorted by time. A Normal note shows only its
                // time; any other type adds its type name, and an overridden angle adds "angle"
                // and its value.
                string Notes(NoteSide side) => string.Join(" ", timeline.notes.Where(n => n.side == side && InView(n.time)).OrderBy(n => n.time)
                    .Select(n => n.time + (n.type == NoteType.Normal ? "" : " " + n.type) + (n.overrideAngle ? " angle " + n.newAngle : "")));
                // Notes and events are filtered to the view, but every timing point of the song is
                // listed.
                text.text = $"{now * 1000:0} ms, 1/{timeline.beatSnapDivisor} beat | right: {Notes(NoteSide.Right)} | left: {Notes(NoteSide.Left)}"
                            + $" | events: {string.Join(" ", timeline.songEvents.FindAll(e => InView(e.time)).ConvertAll(e => e.time.ToString()).ToArray())}"
                            + $" | timing points: {string.Join(" ", editor.song.timingPoints.ConvertAll(p => $"{p.time} ({p.bpm} bpm)").ToArray())}";
            }
        }

        /// <summary>What the song slider's EventTrigger does in the scene: pointer down and up call their handlers.</summary>
        public class PointerTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
        {
            /// <summary>
            /// The host's slide command runs the pointer down and up handlers on the slider's
            /// object, and these two components reach them.
            /// </summary>
            public UnityEvent down = new UnityEvent(), up = new UnityEvent();
            public void OnPointerDown(PointerEventData eventData) => down.Invoke();
            public void OnPointerUp(PointerEventData eventData) => up.Invoke();
        }

        /// <summary>
        /// 441 samples at 44100 Hz on one channel gives a 10 ms clip.
        /// </summary>
        static AudioSfx Sfx(string name) => new AudioSfx().Set("clip", AudioClip.Create(name, 441, 1, 44100, false));

        /// <summary>Playback, speed, save, play-test, back, undo and redo, and the mode tabs.</summary>
        static void BuildEditorTopBar(EditorScene s, AudioSource source)
        {
            Transform bar = AddRect(s.canvas, "TopBar");
            s.speed = Obj("Speed", bar, typeof(RectTransform)).AddComponent<TMP_Dropdown>();
            s.speed.captionText = AddText(s.speed.transform, "Label", "");
            s.speed.AddOptions(new List<string> { "0.25x", "0.5x", "0.75x", "1x" });
            // Index 3 is "1x". It is set without notify, and the speed listener is only added a
            // few lines down, so UpdateSpeed is not called here.
            s.speed.SetValueWithoutNotify(3);
            s.timeScale = bar.gameObject.AddComponent<EditorTimeScaleUI>().Set("editor", s.editor).Set("musicSource", source);
            // Choosing option i calls UpdateSpeed with i; for example, index 1 is "0.5x".
            s.speed.onValueChanged.AddListener(s.timeScale.UpdateSpeed);

            s.songSlider = Obj("SongSlider", bar, typeof(RectTransform)).AddComponent<Slider>();
            // Pressing the slider calls SliderClick and releasing it calls SliderLetGo; the host's
            // slide command sets the value between the two.
            var drag = s.songSlider.gameObject.AddComponent<PointerTrigger>();
            drag.down.AddListener(s.editor.SliderClick);
            drag.up.AddListener(s.editor.SliderLetGo);
            // This text becomes the editor's songTimer.
            var timer = AddText(bar, "Time", "");
            // The ui keeps the Pause and Play buttons as pause and unpause.
            Button pause = AddButton(bar, "Pause", "Pause", s.editor.Pause);
            Button play = AddButton(bar, "Play", "Play", s.editor.UnPause);
            AddButton(bar, "Stop", "Stop", s.editor.Stop);
            AddButton(bar, "Save", "Save", s.editor.SaveSongButton);
            AddButton(bar, "Playtest", "Play-test", s.editor.PlaytestMap);
            AddButton(bar, "Back", "Back to menu", s.editor.GoBackToMenu);
            // The undo/redo component is created before its buttons because their callbacks are
            // its own methods.
            s.undoRedo = bar.gameObject.AddComponent<EditorUndoRedoUI>().Set("timeline", s.timeline);
            s.undoRedo.Set("undoButton", AddButton(bar, "Undo", "Undo", s.undoRedo.Undo)).Set("redoButton", AddButton(bar, "Redo", "Redo", s.undoRedo.Redo));
            s.editor.Set("songTimer", timer);
            s.ui.Set("timeline", s.timeline).Set("pause", pause).Set("unpause", play);
            // The tabs rect is created empty here; BuildEditor adds the indicator and the tab
            // buttons to it.
            s.tabs = AddRect(s.canvas, "Tabs");
        }

        /// <summary>Main mode: inserting notes and events, the selected note's and event's settings, snap and zoom.</summary>
        static void BuildEditorNotePanels(EditorScene s)
        {
            SongEditorUI ui = s.ui;
            NoteTimeline timeline = s.timeline;
            Transform main = s.mainPanel;

            GameObject insert = AddRect(main, "NoteInsert").gameObject;
            // The add buttons pass true and false to AddNoteAtSide respectively.
            AddButton(insert.transform, "AddLeft", "Add left note", () => timeline.AddNoteAtSide(true));
            AddButton(insert.transform, "AddRight", "Add right note", () => timeline.AddNoteAtSide(false));
            AddButton(insert.transform, "ClearAll", "Clear all notes", timeline.ClearAllNotes);
            // This toggle starts on.
            SettingToggle(insert.transform, "ShowNotes", "Show notes", timeline.ToggleMapObjects, on: true);

            GameObject settings = AddRect(main, "NoteSettings").gameObject;
            var time = SettingField(settings.transform, "Time", "Time (ms)", ui.ChangeNoteTime);
            // The option order gives the indexes ChangeNoteType receives: 0 Normal, 1 Reverse, 2
            // Hold Start, 3 Hold End.
            var type = SettingDropdown(settings.transform, "Type", "Type", new List<string> { "Normal", "Reverse", "Hold Start", "Hold End" }, null);
            type.onValueChanged.AddListener(ui.ChangeNoteType);
            var side = AddText(settings.transform, "Side", "");
            AddButton(settings.transform, "ChangeSide", "Change side", ui.ChangeNoteSide);

            GameObject multiple = AddRect(main, "MultipleNoteSettings").gameObject;
            AddButton(multiple.transform, "ChangeSides", "Change sides", ui.ChangeMultipleNotesSides);

            Transform buttons = AddRect(main, "NoteButtons");
            // The ui keeps Delete, Copy and Paste as removeButton, copyButton and pasteButton.
            Button remove = AddButton(buttons, "Remove", "Delete", timeline.ContextAwareRemove);
            Button copy = AddButton(buttons, "Copy", "Copy", timeline.ContextAwareCopy);
            Button paste = AddButton(buttons, "Paste", "Paste", timeline.ContextAwarePaste);

            Transform snapAndZoom = AddRect(main, "Timeline");
            var snap = Obj("Snap", snapAndZoom, typeof(RectTransform)).AddComponent<Slider>();
            // Snap takes whole numbers from 1 to 16 and passes each to SetBeatDivisor.
            snap.minValue = 1; snap.maxValue = 16; snap.wholeNumbers = true;
            snap.onValueChanged.AddListener(ui.SetBeatDivisor);
            var zoom = Obj("Zoom", snapAndZoom, typeof(RectTransform)).AddComponent<Slider>();
            // Zoom runs from 2 to 50 and is not limited to whole numbers.
            zoom.minValue = 2; zoom.maxValue = 50;
            zoom.onValueChanged.AddListener(ui.SetZoom);

            GameObject eventInsert = AddRect(main, "EventInsert").gameObject;
            AddButton(eventInsert.transform, "InsertEvent", "Insert event", timeline.InsertEvent);
            GameObject eventSettings = AddRect(main, "EventSettings").gameObject;
            Transform e = eventSettings.transform;
            var colorToggle = SettingToggle(e, "Color", "Color change", null);
            // The color toggle is created with no callback; ToggleEventColorPanel is attached
            // afterwards as a persistent listener, with the cast giving the delegate type.
            colorToggle.onValueChanged.AddPersistentListener((UnityAction<bool>)ui.ToggleEventColorPanel);
            var particlesToggle = SettingToggle(e, "Particles", "Particles", ui.ToggleEventParticles);
            var specialToggle = SettingToggle(e, "Special", "Special section", ui.ToggleEventSpecial);
            var eventTime = SettingField(e, "EventTime", "Time (ms)", ui.EventSetTime);
            Transform colorGroup = Obj("ColorGroup", e, typeof(RectTransform), typeof(CanvasGroup)).transform;
            var transition = SettingField(colorGroup, "Transition", "Transition time", ui.EventSetColorTransition);
            var r = SettingField(colorGroup, "R", "R", ui.EventSetColorR);
            var g = SettingField(colorGroup, "G", "G", ui.EventSetColorG);
            var b = SettingField(colorGroup, "B", "B", ui.EventSetColorB);
            // Each color slider calls the same setter as its R, G or B field. The sliders are only
            // created while the ui chain below runs, so they become the last children of the color
            // group.
            Slider ColorSlider(string name, UnityAction<float> set)
            {
                var slider = Obj(name, colorGroup, typeof(RectTransform)).AddComponent<Slider>();
                slider.onValueChanged.AddListener(set);
                return slider;
            }
            GameObject oneShot = AddRect(colorGroup, "OneShot").gameObject;
            var oneShotToggle = SettingToggle(oneShot.transform, "OneShot", "One shot", ui.EventSetOneShot);
            var hold = SettingField(oneShot.transform, "Hold", "Hold time", ui.EventSetOneShotDuration);
            var back = SettingField(oneShot.transform, "TransitionBack", "Transition back time", ui.EventSetOneShotTransition);
            Transform particlesGroup = Obj("ParticlesGroup", e, typeof(RectTransform), typeof(CanvasGroup)).transform;
            // The dropdown and particleTypes are both built from this one list, so they stay in
            // the same order.
            var particleNames = new List<string> { "Beams", "Fireworks", "Sprinkles", "Stars" };
            var particleType = SettingDropdown(particlesGroup, "ParticleType", "ParticleType", particleNames, null);
            particleType.onValueChanged.AddListener(ui.EventSetParticlesType);
            var duration = SettingField(particlesGroup, "Duration", "Duration", ui.EventSetParticlesDuration);

            ui.Set("noteSettingsPanel", settings).Set("multipleNoteSettingsPanel", multiple).Set("noteInsertPanel", insert)
                .Set("noteTimeField", time).Set("noteTypeField", type).Set("noteSideText", side)
                .Set("snapSlider", snap).Set("snapSliderText", AddText(snapAndZoom, "SnapText", "")).Set("zoomSlider", zoom)
                .Set("zoomSliderText", AddText(snapAndZoom, "ZoomText", "")).Set("removeButton", remove).Set("copyButton", copy)
                .Set("pasteButton", paste).Set("eventSettingsPanel", eventSettings).Set("eventInsertPanel", eventInsert)
                .Set("eventColorToggle", colorToggle).Set("eventParticlesToggle", particlesToggle).Set("eventSpecialToggle", specialToggle)
                .Set("eventTimeField", eventTime).Set("eventColorTransitionTimeField", transition).Set("eventParticlesDurationField", duration)
                .Set("eventParticleTypeField", particleType).Set("colorGroup", colorGroup.GetComponent<CanvasGroup>())
                .Set("particlesGroup", particlesGroup.GetComponent<CanvasGroup>()).Set("rInputField", r).Set("gInputField", g).Set("bInputField", b)
                .Set("rSlider", ColorSlider("RSlider", ui.EventSetColorR)).Set("gSlider", ColorSlider("GSlider", ui.EventSetColorG))
                .Set("bSlider", ColorSlider("BSlider", ui.EventSetColorB)).Set("oneShotSettings", oneShot).Set("eventOneshotToggle", oneShotToggle)
                .Set("eventOneshotHoldTimeField", hold).Set("eventOneShotTransitionBackTimeField", back)
                .Set("particleTypes", particleNames.ConvertAll(n => ParticlesLoader.GetParticles(n + "Particles")));
        }

        /// <summary>Timing mode: the tempo markers, their BPM and time, and the metronome.</summary>
        static void BuildEditorTimingPanel(EditorScene s)
        {
            Transform panel = s.timingPanel;
            var settings = panel.gameObject.AddComponent<TimingPointSettings>();
            s.timingSettings = settings;
            var offsets = Obj("Offsets", panel, typeof(RectTransform), typeof(CanvasGroup));
            // For -10, -1, 1 and 10, the names come out as "-10", "-1", "+1" and "+10". Each
            // lambda captures its own loop value.
            foreach (int ms in new[] { -10, -1, 1, 10 })
                AddButton(offsets.transform, (ms > 0 ? "+" : "") + ms, (ms > 0 ? "+" : "") + ms + " ms", () => settings.MoveTimeByAmount(ms));
            // TimingPointSettings is created first because the fields and buttons below call its
            // methods.
            settings.Set("timeManager", s.time).Set("timingPointManager", s.timingPoints).Set("songEditor", s.editor)
                .Set("bpmField", SettingField(panel, "Bpm", "BPM", settings.UpdateBpm))
                .Set("timeField", SettingField(panel, "TimingTime", "Time (ms)", settings.UpdateTime))
                .Set("offsetButtons", offsets.GetComponent<CanvasGroup>())
                .Set("selectNextButton", AddButton(panel, "Next", "Next", settings.GoToNextTimingPoint))
                .Set("selectPreviousButton", AddButton(panel, "Previous", "Previous", settings.GoToPreviousTimingPoint))
                .Set("removeButton", AddButton(panel, "Remove", "Remove", settings.RemoveTimingPoint))
                .Set("addButton", AddButton(panel, "Add", "Add timing point", settings.AddTimingPoint))
                .Set("currentTimeButton", AddButton(panel, "CurrentTime", "Set to current time", settings.SetToCurrentTime));
            // The metronome toggle starts on.
            SettingToggle(panel, "Metronome", "Metronome", s.metronome.ToggleMetronome, on: true);
        }

        /// <summary>Setup mode: title, artist, difficulty name, preview time, BPM and offset, rotation speed and appear time, cover, difficulties.</summary>
        static void BuildEditorSetupPanel(EditorScene s)
        {
            Transform panel = s.setupPanel;
            s.setup = panel.gameObject.AddComponent<EditorSetupUI>();
            s.songSettings = panel.gameObject.AddComponent<EditorSongSettingsUI>();
            EditorSetupUI setup = s.setup;
            EditorSongSettingsUI song = s.songSettings;
            // The rotation speed and appear time fields are made once and handed to both the setup
            // UI and the song settings.
            var rotation = SettingField(panel, "RotationSpeed", "Rotation speed", song.SetRotSpeed);
            var appear = SettingField(panel, "AppearTime", "Appear time", song.SetAppearTime);
            setup.Set("editor", s.editor).Set("previewTimeInputField", SettingField(panel, "PreviewTime", "Preview time", setup.ChangeTimeInput))
                .Set("nameField", SettingField(panel, "Title", "Title", setup.ChangeDisplayName))
                .Set("artistField", SettingField(panel, "Artist", "Artist", setup.ChangeArtistName))
                .Set("diffField", SettingField(panel, "Difficulty", "Difficulty name", setup.ChangeDifficultyName))
                .Set("rotationSpeedField", rotation).Set("appearTimeField", appear);
            AddButton(panel, "PreviewHere", "Preview from here", setup.ChangeTimeButton);
            // The offset field has no callback; the buttons below change the offset instead.
            // Rotation speed is bounded to 10–500 and appear time to 0.3–3.
            song.Set("timeManager", s.time).Set("songEditor", s.editor).Set("bpmField", SettingField(panel, "SongBpm", "BPM", song.ClampBpm))
                .Set("offsetField", SettingField(panel, "Offset", "Offset (ms)", null)).Set("rotationSpeedField", rotation).Set("appearTimeField", appear)
                .Set("rotSpeedMinMax", new Vector2(10, 500)).Set("appearTimeMinMax", new Vector2(0.3f, 3f));
            // Named "Offset-10", "Offset-1", "Offset+1" and "Offset+10"; each calls ChangeOffset
            // with its own amount.
            foreach (int ms in new[] { -10, -1, 1, 10 })
                AddButton(panel, "Offset" + (ms > 0 ? "+" : "") + ms, (ms > 0 ? "+" : "") + ms + " ms", () => song.ChangeOffset(ms));
            AddButton(panel, "Apply", "Apply BPM and offset", song.ApplyOffsetAndBpm);

            var image = Obj("Cover", panel, typeof(RectTransform)).AddComponent<RawImage>();
            s.cover = image.gameObject.AddComponent<EditorPreviewImage>().Set("editor", s.editor).Set("image", image);
            AddButton(panel, "ChangeCover", "Change cover", s.cover.ChangeImage);

            Transform list = AddRect(panel, "Difficulties");
            // The difficulty row template carries its own Button as mainButton, an "(editing)"
            // marker, a name, an info text and a Delete button.
            GameObject template = AddRect(list, "Difficulty").gameObject;
            var current = AddText(template.transform, "Editing", "(editing)").gameObject;
            var deleteButton = AddButton(template.transform, "Delete", "Delete");
            template.AddComponent<EditorDifficultyButton>().Set("diffName", AddText(template.transform, "Name", ""))
                .Set("countAndDensity", AddText(template.transform, "Info", "")).Set("mainButton", template.AddComponent<Button>())
                .Set("deleteButton", deleteButton).Set("currentlyEditing", current);
            // The delete confirmation reuses SkinPurchasePopup, handing it this popup's Delete
            // button as confirmButton; Cancel just hides it.
            GameObject popup = AddRect(panel, "DeletePopup").gameObject;
            AddText(popup.transform, "Text", "Delete this difficulty?");
            var confirm = AddButton(popup.transform, "Confirm", "Delete");
            AddButton(popup.transform, "Cancel", "Cancel", () => popup.SetActive(false));
            popup.SetActive(false);
            // The difficulty panel is created before its buttons because they call its methods.
            s.difficulties = panel.gameObject.AddComponent<EditorDifficultyPanel>();
            s.difficulties.Set("songEditor", s.editor).Set("difficultyButtonTemplate", template.GetComponent<EditorDifficultyButton>())
                .Set("addNewButton", AddButton(panel, "NewDifficulty", "New difficulty", s.difficulties.NewDifficulty))
                .Set("cloneButton", AddButton(panel, "CloneDifficulty", "Clone difficulty", s.difficulties.CloneDifficulty))
                .Set("deletePopup", popup.AddComponent<SkinPurchasePopup>().Set("confirmButton", confirm));
        }

        /// <summary>The editor's keys and mouse, bound as the scene binds them; scrollup / scrolldown stand for the wheel.</summary>
        static void BuildEditorInput(EditorScene s)
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap map = asset.AddActionMap("Editor");
            // The sixteen actions of the "Editor" map. scrollup and scrolldown have no handler of
            // their own; they forward to scroll.
            string[] names = { "select", "addnote", "changeside", "delete", "copy", "paste", "undo", "redo", "space", "save", "scroll", "scrollup", "scrolldown", "ctrl", "shift", "alt" };
            foreach (string name in names) map.AddAction(Action(name));
            // The PlayerInput goes on the inactive root, so it only starts once the loader
            // activates the editor.
            s.input = s.root.AddComponent<PlayerInput>();
            s.input.actions = asset;
            NoteTimeline t = s.timeline;
            SongEditor e = s.editor;
            var keys = s.root.GetComponent<EditorFunctionButtons>();
            s.input.Bind("select", t.SelectNotes);
            s.input.Bind("addnote", t.AddNoteRightClick);
            s.input.Bind("changeside", t.ChangeNoteSide);
            s.input.Bind("delete", t.PressDelete);
            s.input.Bind("copy", t.PressCopy);
            s.input.Bind("paste", t.PressPaste);
            s.input.Bind("undo", t.PressUndo);
            s.input.Bind("redo", t.PressRedo);
            s.input.Bind("space", e.SpacebarPause);
            s.input.Bind("save", e.SaveShortcut);
            s.input.Bind("scroll", e.ScrollSnap);
            // On a performed press, this fires scroll as performed with (0, 1), and scrolldown
            // does the same with (0, -1). A script that can only press actions can therefore reach
            // ScrollSnap.
            s.input.Bind("scrollup", c => { if (c.performed) Action("scroll").Fire(InputActionPhase.Performed, new Vector2(0, 1)); });
            s.input.Bind("scrolldown", c => { if (c.performed) Action("scroll").Fire(InputActionPhase.Performed, new Vector2(0, -1)); });
            s.input.Bind("ctrl", keys.Ctrl);
            s.input.Bind("shift", keys.Shift);
            s.input.Bind("alt", keys.Alt);
            // DisableInputOnTransition gets the editor's PlayerInput.
            s.root.AddComponent<DisableInputOnTransition>().Set("input", s.input);
        }
    }
}
