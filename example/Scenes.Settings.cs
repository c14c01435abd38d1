// The menu's settings (the Settings panel with its gameplay, graphics and sound tabs), the offset
// calibration screen with the TimeManager it drives, and the appliers that react to each setting
// (mixer volumes, bloom, blur, particles, canvas scale mode, mobile resolution, FPS limit and vsync).
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>What the settings part of scene 1 holds, for tests.</summary>
        public class SettingsScene
        {
            /// <summary>
            /// Filled in by BuildMenuSettings and stored in SettingsMenu.
            /// </summary>
            public Settings settings;
            public GameObject panel, blur, ambientParticles;
            public GameplaySettings gameplay;
            public GraphicsSettings graphics;
            public SoundSettings sound;
            public CalibrationScreen calibration;
            public TimeManager calibrationTime;
            public Volume postProcessing;
        }

        /// <summary>
        /// Set at the start of BuildMenuSettings, before the rest of the settings UI is built.
        /// </summary>
        public static SettingsScene SettingsMenu;

        /// <summary>Beats of the calibration clip (a blank placeholder at 140 BPM: 18900 samples a beat at 44.1 kHz).</summary>
        const int CalibrationBeats = 128;

        /// <summary>
        /// Part of building the menu scene: it adds the appliers, the settings panel with three
        /// tabs, and the offset calibration screen with its own clock and input bindings.
        /// </summary>
        static partial void BuildMenuSettings(MenuScene m)
        {
            var s = new SettingsScene();
            SettingsMenu = s;
            // Keeps the post-processing Volume created by AddSettingsAppliers so the settings
            // scene can reach it.
            s.postProcessing = AddSettingsAppliers();
            m.canvas.gameObject.AddComponent<CanvasScaleModeSwitcher>();
            // The 100 to 300 range here matches the mobile resolution scale slider built in the
            // graphics tab.
            Obj("SettingsAppliers").AddComponent<GraphicsSettingsApplier>().Set("minMaxMobileRes", new Vector2(100, 300));
            s.blur = Obj("Blur", m.canvas, typeof(RectTransform), typeof(Image));
            s.blur.AddComponent<BlurToggler>();
            // Ambient particles are created at the scene root rather than under the canvas, with a
            // toggler for the particle setting.
            s.ambientParticles = Obj("AmbientParticles", null, typeof(ParticleSystem));
            s.ambientParticles.AddComponent<ParticleSystemToggler>();

            // the panel and its tabs
            s.settings = Add<Settings>("Settings", m.canvas);
            s.panel = Obj("SettingsPanel", m.canvas, typeof(RectTransform));
            s.settings.Set("settingsPanel", s.panel);
            // Custom maps may be absent from the menu; when present it gets the settings panel as
            // its settings canvas.
            m.customMaps?.Set("settingsCanvas", s.panel);
            MenuScene.AddText(s.panel.transform, "Title", "Settings");
            Transform buttons = MenuScene.AddRect(s.panel.transform, "Tabs");
            Transform tabs = MenuScene.AddRect(s.panel.transform, "TabContent");
            // Each pass adds a tab button with a Selected child under Tabs and a content rect
            // under TabContent, in the same order, so GetChild(0), (1) and (2) below are Gameplay,
            // Graphics and Sound.
            foreach (string tab in new[] { "Gameplay", "Graphics", "Sound" })
            {
                Button button = MenuScene.AddButton(buttons, tab + "Tab", tab);
                Obj("Selected", button.transform, typeof(RectTransform), typeof(Image));
                MenuScene.AddRect(tabs, tab);
            }
            s.panel.AddComponent<SettingsTabs>().Set("tabButtonsParent", buttons.gameObject).Set("tabParent", tabs.gameObject)
                .Set("tabTween", tabs.gameObject.AddComponent<ScaleTween>());
            MenuScene.AddButton(s.panel.transform, "Close", "Close", s.settings.ToggleSettings);
            // The panel starts hidden; the title button and Close both call ToggleSettings, and
            // esc can close it.
            s.panel.SetActive(false);
            m.AddTitleButton("Settings", "Settings", s.settings.ToggleSettings);
            m.AddEscClosable(s.panel);

            s.gameplay = BuildGameplayTab(tabs.GetChild(0));
            s.graphics = BuildGraphicsTab(tabs.GetChild(1));
            s.sound = BuildSoundTab(tabs.GetChild(2));

            // the calibration screen, opened from the gameplay tab in place of the settings panel
            GameObject clock = Obj("CalibrationTime");
            // A separate clock for calibration that does not play on awake and has no pre-start
            // time, so nothing sounds until the calibration screen starts it.
            s.calibrationTime = clock.AddComponent<TimeManager>();
            s.calibrationTime.Set("source", clock.GetComponent<AudioSource>());
            s.calibrationTime.playOnAwake = false;
            s.calibrationTime.preStartTime = 0;
            // If the menu has no clock of its own, the calibration clock becomes the menu's clock.
            if (m.time == null) m.time = s.calibrationTime;

            GameObject screen = Obj("Calibration", m.canvas, typeof(RectTransform));
            GameObject normalText = Obj("NormalText", screen.transform, typeof(RectTransform));
            GameObject mobileText = Obj("MobileText", screen.transform, typeof(RectTransform));
            MenuScene.AddText(mobileText.transform, "Text", "Tap the circle to the beat.");
            Image tap = Obj("Tap", screen.transform, typeof(RectTransform)).AddComponent<Image>();
            ((RectTransform)tap.transform).sizeDelta = new Vector2(300, 300);
            Transform approach = MenuScene.AddRect(screen.transform, "ApproachCircle");
            Transform circle = MenuScene.AddRect(screen.transform, "Circle");
            // Left and right only get default arrow-key bindings when they have none; for example
            // "left" becomes "<Keyboard>/leftArrow".
            foreach (string action in new[] { "left", "right" })
                if (Action(action).bindings.Count == 0) Action(action).AddBinding($"<Keyboard>/{action}Arrow");
            // The clip is 128 × 18900 = 2,419,200 mono samples at 44,100 Hz, about 54.9 seconds,
            // since 140 BPM is 60/140 ≈ 0.4286 s, or 18,900 samples, per beat. The approach circle
            // scales between 1 and 2.
            s.calibration = screen.AddComponent<CalibrationScreen>().Set("musicPlayer", m.playlist).Set("timeManager", s.calibrationTime)
                .Set("calibrationAudio", AudioClip.Create("Calibration", CalibrationBeats * 18900, 1, 44100, false))
                .Set("normalMainText", normalText).Set("mobileMainText", mobileText).Set("tapImage", tap).Set("tapImagePadding", new Vector2(20, 20))
                .Set("leftInput", InputActionReference.Create(Action("left"))).Set("rightInput", InputActionReference.Create(Action("right")))
                .Set("mainText", MenuScene.AddText(normalText.transform, "Text", "")).Set("offsetsText", MenuScene.AddText(screen.transform, "Offsets", ""))
                .Set("approachCircle", approach).Set("approachCircleMinMaxScale", new Vector2(1, 2)).Set("normalCircle", circle);
            MenuScene.AddButton(screen.transform, "ApplyAverage", "Apply average", s.calibration.ApplyAverageOffset);
            MenuScene.AddButton(screen.transform, "ApplyMedian", "Apply median", s.calibration.ApplyMedianOffset);
            // Back and Calibrate swap between the calibration screen and the settings panel, so
            // these buttons show only one of the two.
            MenuScene.AddButton(screen.transform, "Back", "Back", () => { screen.SetActive(false); s.panel.SetActive(true); });
            MenuScene.AddButton(s.gameplay.transform, "Calibrate", "Calibrate offset", () => { s.panel.SetActive(false); screen.SetActive(true); });
            screen.SetActive(false);
            m.AddEscClosable(screen);

            // The menu's input must already hold a "Menu" action map; left and right join it, and
            // each press goes to RegisterInput on the calibration screen.
            InputActionMap map = m.input.actions.FindActionMap("Menu");
            map.AddAction(Action("left"));
            map.AddAction(Action("right"));
            m.input.Bind("left", s.calibration.RegisterInput);
            m.input.Bind("right", s.calibration.RegisterInput);
        }

        /// <summary>The appliers a scene with sound and post-processing keeps: mixer volumes and bloom.</summary>
        public static Volume AddSettingsAppliers()
        {
            // Volume settings are applied through the MasterMixer loaded from Resources.
            Add<AudioSettingsApplier>("AudioSettings").Set("mixer", (AudioMixer)Resources.Load("MasterMixer"));
            // Each call makes a new profile with only Bloom added, and true marks all of Bloom's
            // parameters as overridden; BloomEffectScaler sits on the same object.
            var volume = Add<Volume>("PostProcessing");
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.Add<Bloom>(true);
            volume.gameObject.AddComponent<BloomEffectScaler>();
            // The Volume is returned for callers that keep it; the play scene discards it.
            return volume;
        }

        static GameplaySettings BuildGameplayTab(Transform tab)
        {
            var g = tab.gameObject.AddComponent<GameplaySettings>();
            // The offset is applied on end of edit and limited to integer input.
            TMP_InputField offset = SettingField(tab, "Offset", "Offset (ms)", g.Offset);
            offset.contentType = TMP_InputField.ContentType.IntegerNumber;
            // The FPS limit handler receives the option index: 0 is VSync, 1 to 5 are 30 to 240,
            // and 6 is Unlimited.
            return g.Set("showFpsToggle", SettingToggle(tab, "ShowFps", "Show FPS", g.ShowFps))
                .Set("fpsLimitDropdown", SettingDropdown(tab, "FpsLimit", "FPS limit", new[] { "VSync", "30", "60", "75", "144", "240", "Unlimited" }, g.FpsLimit))
                .Set("offsetInputField", offset)
                .Set("specialSectionEffectsToggle", SettingToggle(tab, "SpecialSectionEffects", "Special section effects", g.SpecialSectionEffects))
                .Set("scaleSlider", SettingSlider(tab, "Scale", "Playfield scale", 0.5f, 1.5f, false, g.Scale))
                .Set("nicknameInputField", SettingField(tab, "Nickname", "Nickname", g.Nickname))
                .Set("swapAccuracyComboToggle", SettingToggle(tab, "SwapAccuracyCombo", "Swap accuracy and combo", g.SwapAccuracyCombo))
                .Set("judgementBarToggle", SettingToggle(tab, "JudgementBar", "Judgement bar", g.ToggleJudgementBar));
        }

        static GraphicsSettings BuildGraphicsTab(Transform tab)
        {
            var g = tab.gameObject.AddComponent<GraphicsSettings>();
            // The resolution dropdown starts with one empty option and no handler;
            // ResolutionDropdown is given the dropdown to fill and manage.
            TMP_Dropdown resolutions = SettingDropdown(tab, "Resolution", "Resolution", new[] { "" }, null);
            Add<ResolutionDropdown>("ResolutionDropdown", tab).dropdownMenu = resolutions;
            // Mobile resolution scale snaps to whole numbers from 100 to 300; bloom below ranges
            // from 0 to 5.
            return g.Set("mobileResolutionScaleSlider", SettingSlider(tab, "MobileResolutionScale", "Resolution scale", 100, 300, true, g.MobileResolutionScale))
                .Set("fullscreenModeDropdown", SettingDropdown(tab, "FullscreenMode", "Fullscreen mode", new[] { "Windowed", "Borderless", "Fullscreen" }, g.FullscreenMode))
                .Set("blurToggle", SettingToggle(tab, "Blur", "Blur", g.Blur))
                .Set("bloomSlider", SettingSlider(tab, "Bloom", "Bloom", 0, 5, false, g.Bloom))
                .Set("noteParticlesToggle", SettingToggle(tab, "NoteParticles", "Note particles", g.NoteParticles))
                .Set("songParticlesToggle", SettingToggle(tab, "SongParticles", "Song particles", g.SongParticles))
                .Set("ambientParticlesToggle", SettingToggle(tab, "AmbientParticles", "Ambient particles", g.AmbientParticles));
        }

        static SoundSettings BuildSoundTab(Transform tab)
        {
            var s = tab.gameObject.AddComponent<SoundSettings>();
            // The three volume sliders snap to whole numbers from 0 to 100.
            return s.Set("muteHitsoundsToggle", SettingToggle(tab, "MuteHitsounds", "Mute hitsounds", s.MuteHitsounds))
                .Set("releaseHitsoundToggle", SettingToggle(tab, "ReleaseHitsound", "Hold release hitsound", s.ReleaseHitsounds))
                .Set("muteInBgToggle", SettingToggle(tab, "MuteInBg", "Mute in background", s.MuteInBg))
                .Set("masterSlider", SettingSlider(tab, "Master", "Master volume", 0, 100, true, s.Master))
                .Set("musicSlider", SettingSlider(tab, "Music", "Music volume", 0, 100, true, s.Music))
                .Set("sfxSlider", SettingSlider(tab, "Sfx", "Effects volume", 0, 100, true, s.Sfx));
        }

        /// <summary>A toggle with its label and its state shown after it (on / off), calling onChange when flipped.</summary>
        static Toggle SettingToggle(Transform parent, string name, string label, UnityAction<bool> onChange, bool on = false)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform), typeof(Image));
            var toggle = go.AddComponent<Toggle>();
            // The initial state is set without firing listeners; none of the callers shown pass
            // on, so these toggles start off.
            toggle.SetIsOnWithoutNotify(on);
            MenuScene.AddText(go.transform, "Label", label);
            TextMeshProUGUI state = MenuScene.AddText(go.transform, "State", on ? "on" : "off");
            // The state text listener is added before onChange, so "on" or "off" is already
            // updated when the handler runs.
            toggle.onValueChanged.AddListener(on => state.text = on ? "on" : "off");
            if (onChange != null) toggle.onValueChanged.AddListener(onChange);
            return toggle;
        }

        /// <summary>A slider with its label and its value shown beside it (SliderText).</summary>
        static Slider SettingSlider(Transform parent, string name, string label, float min, float max, bool wholeNumbers, UnityAction<float> onChange)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform));
            var slider = go.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            // With wholeNumbers set, the slider rounds values to integers within min and max.
            slider.wholeNumbers = wholeNumbers;
            MenuScene.AddText(go.transform, "Label", label);
            // The value text gets a SliderText that is given this slider to show its value.
            MenuScene.AddText(go.transform, "Value", "").gameObject.AddComponent<SliderText>().Set("slider", slider);
            if (onChange != null) slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        /// <summary>A dropdown of the options, its caption showing the chosen one.</summary>
        static TMP_Dropdown SettingDropdown(Transform parent, string name, string label, IEnumerable<string> options, UnityAction<int> onChange)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform), typeof(Image));
            var dropdown = go.AddComponent<TMP_Dropdown>();
            MenuScene.AddText(go.transform, "Label", label);
            dropdown.captionText = MenuScene.AddText(go.transform, "Caption", "");
            // The options replace the dropdown's list; no value is set here, so index 0 starts
            // selected.
            dropdown.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
            if (onChange != null) dropdown.onValueChanged.AddListener(onChange);
            return dropdown;
        }

        /// <summary>An input field with its text, placeholder and label (the third text, as the editor's note panel reads it); onEndEdit calls the handler.</summary>
        static TMP_InputField SettingField(Transform parent, string name, string label, UnityAction<string> onEndEdit)
        {
            GameObject go = Obj(name, parent, typeof(RectTransform), typeof(Image));
            var field = go.AddComponent<TMP_InputField>();
            // The texts are added in the order Text, Placeholder and Label, which makes the label
            // the third text child; the placeholder starts empty.
            field.textComponent = MenuScene.AddText(go.transform, "Text", "");
            field.placeholder = MenuScene.AddText(go.transform, "Placeholder", "");
            MenuScene.AddText(go.transform, "Label", label);
            // onEndEdit fires when editing finishes, not on each keystroke; callers that need
            // every change listen to onValueChanged instead.
            if (onEndEdit != null) field.onEndEdit.AddListener(onEndEdit);
            return field;
        }
    }
}
