/*
 * Opens the settings menu in scene 1 and drives its controls. The tests check that each value
 * reaches the part of the game that applies it (offset, frame limit, audio mixer, post-processing,
 * screen and canvas) and survives a restart read back from the data folder. The second test runs
 * audio calibration and checks that the play clock uses its offset. OpenSettings reloads scene 1
 * and reopens the menu, so it also serves as the restart.
 */
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class SettingsTests
    {
        static Scenes.SettingsScene OpenSettings()
        {
            SceneManager.LoadScene(1);
            // Half a second lets scene 1 start up before the menu is toggled open, and 0.2 s more
            // lets it appear.
            EngineLoop.Run(0.5f);
            Scenes.SettingsMenu.settings.ToggleSettings();
            EngineLoop.Run(0.2f);
            return Scenes.SettingsMenu;
        }

        /// <summary>
        /// Finds the named child of a tab and returns its component of type T.
        /// </summary>
        static T Control<T>(Component tab, string name) where T : Component => tab.transform.Find(name).GetComponent<T>();

        static void ShowTab(Scenes.SettingsScene s, string tab)
        {
            // Tab buttons are named after the tab plus "Tab", under "Tabs".
            s.panel.transform.Find("Tabs/" + tab + "Tab").GetComponent<Button>().Press();
            EngineLoop.Run(0.2f);
        }

        [Fact]
        public void EachTabsControlsReachTheirAppliersAndSurviveARestart()
        {
            string data = Engine.Start();
            var s = OpenSettings();
            var offset = Control<TMP_InputField>(s.gameplay, "Offset");
            // -900 is out of range and is stored as -500; the text "abc" that follows is ignored,
            // so the value stays -500.
            offset.text = "-900";
            offset.Submit();
            Assert.Equal(-500, GlobalOffset.OffsetMs);
            offset.text = "abc";
            offset.Submit();
            Assert.Equal(-500, GlobalOffset.OffsetMs);
            Control<Toggle>(s.gameplay, "ShowFps").Press();
            // FpsLimit option 0 gives vSync with no frame target, and option 2 gives 60 fps
            // without vSync.
            Control<TMP_Dropdown>(s.gameplay, "FpsLimit").Choose(0);
            Assert.True(Object.FindObjectOfType<FpsCounter>().transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal((1, 0), (QualitySettings.vSyncCount, Application.targetFrameRate));
            Control<TMP_Dropdown>(s.gameplay, "FpsLimit").Choose(2);
            Assert.Equal((0, 60), (QualitySettings.vSyncCount, Application.targetFrameRate));

            ShowTab(s, "Sound");
            // A slider value of 40 maps to a gain of 0.4, which is 20·log10(0.4) ≈ -7.96 dB on the
            // mixer, checked to three decimals.
            Control<Slider>(s.sound, "Music").value = 40;
            ((AudioMixer)Resources.Load("MasterMixer")).GetFloat("MusicVol", out float musicDb);
            Assert.Equal(20 * Mathf.Log10(0.4f), musicDb, 3);

            ShowTab(s, "Graphics");
            Control<Slider>(s.graphics, "Bloom").value = 2.5f;
            Control<Toggle>(s.graphics, "Blur").Press();
            Control<Toggle>(s.graphics, "AmbientParticles").Press();
            // Fullscreen mode 0 and resolution option 10 give a 1280 x 1024 window, as asserted
            // below and after the restart.
            Control<TMP_Dropdown>(s.graphics, "FullscreenMode").Choose(0);
            Control<TMP_Dropdown>(s.graphics, "Resolution").Choose(10);
            s.postProcessing.profile.TryGet(out Bloom bloom);
            Assert.Equal(2.5f, bloom.intensity.value);
            Assert.False(s.blur.activeSelf);
            Assert.False(s.ambientParticles.activeSelf);
            Assert.Equal((1280, 1024), (Screen.width, Screen.height));
            Assert.Equal(1, Scenes.Menu.canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);

            // a restart: the preferences are read back from the data folder and the menu is built anew
            (Application.targetFrameRate, QualitySettings.vSyncCount) = (-1, 1);
            // With the frame settings reset just above and the path pointing at the data folder,
            // reopening the menu has to restore everything from the saved preferences.
            Application.persistentDataPath = data;
            s = OpenSettings();
            Assert.Contains("1280", System.IO.File.ReadAllText(System.IO.Path.Combine(data, "PlayerPrefs.json"))); // the window, for the next launch
            Assert.Equal((1280, FullScreenMode.Windowed), (Screen.width, Screen.fullScreenMode));
            Assert.Equal((0, 60), (QualitySettings.vSyncCount, Application.targetFrameRate));
            Assert.Equal("-500", Control<TMP_InputField>(s.gameplay, "Offset").text);
            Assert.True(Control<Toggle>(s.gameplay, "ShowFps").isOn);
            Assert.Equal("60", Control<TMP_Dropdown>(s.gameplay, "FpsLimit").captionText.text);
            Assert.False(s.blur.activeSelf);
            ShowTab(s, "Sound");
            Assert.Equal(40, Control<Slider>(s.sound, "Music").value);
            ShowTab(s, "Graphics");
            Assert.Equal(2.5f, Control<Slider>(s.graphics, "Bloom").value);
            Assert.Equal("1280 x 1024", Control<TMP_Dropdown>(s.graphics, "Resolution").captionText.text);
            Assert.False(Control<Toggle>(s.graphics, "AmbientParticles").isOn);

            // the playfield scale reaches the play scene's discs
            s.gameplay.Scale(1.2f);
            using var player = new Player();
            // The playfield scale set in the menu must reach the object tagged "Player" once the
            // play scene loads.
            Assert.Equal(1.2f, GameObject.FindWithTag("Player").transform.localScale.x);
        }

        [Fact]
        public void CalibrationAveragesTapsNearTheBeatAndThePlayClockAppliesIt()
        {
            Engine.Start();
            // A non-zero offset before calibrating shows that pressing Calibrate resets it to 0.
            GlobalOffset.OffsetMs = 40;
            var s = OpenSettings();
            s.gameplay.transform.Find("Calibrate").GetComponent<Button>().Press();
            Assert.Equal(0, GlobalOffset.OffsetMs);

            // taps 20, 25, 45 and 150 ms after beats 2, 4, 6, 8: the last is too far from a beat
            float beat = 60f / 140;
            int[] late = { 20, 25, 45, 150 };
            for (int i = 0; i < late.Length; i++)
            {
                double at = beat * (2 + 2 * i) + late[i] / 1000.0;
                while (s.calibrationTime.GetCurrentAudioTime() < at - EngineLoop.FrameTime) EngineLoop.Step(EngineLoop.FrameTime);
                EngineLoop.Step((float)(at - s.calibrationTime.GetCurrentAudioTime()));
                Scenes.Action(i % 2 == 0 ? "right" : "left").Press();
                Scenes.Action(i % 2 == 0 ? "right" : "left").Release();
            }
            // The 150 ms tap is dropped. The other taps, 20, 25 and 45 ms, give a mean of 30 and a
            // median of 25, shown negative.
            Assert.Equal("Avg. offset: -30ms \nMedian offset: -25ms", s.calibration.transform.Find("Offsets").GetComponent<TMP_Text>().text);
            s.calibration.ApplyAverageOffset();
            s.calibration.transform.Find("Back").GetComponent<Button>().Press();
            Assert.Equal("-30", s.gameplay.transform.Find("Offset").GetComponent<TMP_InputField>().text);

            // in the play scene, presses 30 ms late (by the audio) are judged on time
            using var player = new Player();
            player.PlayMap();
            // All 26 notes are pressed on the song clock; with the -30 ms offset applied, the mean
            // judged offset must stay within ±9 ms.
            Assert.Equal(26, player.Judgements.Count);
            Assert.InRange(player.Judgements.Average(j => j.offset), -9, 9);
        }
    }
}
