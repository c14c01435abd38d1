/*
 * Tests for the song editor (scene build index 3) on the starter map the menu writes. They drive
 * it through named input actions, UI presses and host commands, and step the engine loop after
 * each action. They then check the timeline, the in-memory song, or the map reread from its .song
 * file. Open and Reload are internal and are shared with EditorEventsTests. Dispose resets the
 * statics that loading and play-testing set, so each test starts from the same state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shares the "engine" collection with EditorEventsTests, so xUnit never runs the two classes
    /// at the same time against the one engine.
    /// </summary>
    [Collection("engine")]
    public class EditorTests : System.IDisposable
    {
        static Scenes.EditorScene E => Scenes.Editor;

        /// <summary>What editing and play-testing leave in statics is not left to the next test.</summary>
        public void Dispose()
        {
            EditorMapLoader.customMapToLoad = null;
            SongLoader.songToLoad = null;
            // A play-test can change the menu's play state. Resetting it keeps the next menu load
            // normal.
            MainMenu.playedState = MainMenu.PlayState.Normal;
        }

        /// <summary>
        /// Opens the editor on the starter map the menu's first run writes (or on map, in this run), as the custom maps
        /// panel's Edit does (or through that panel).
        /// </summary>
        internal static Scenes.EditorScene Open(bool fromMenu = false, CustomSong map = null)
        {
            // With no map, a fresh start is needed so that loading scene 1 below writes the
            // starter map. With a map, the current run and the files it saved are kept.
            if (map == null) Engine.Start();
            if (fromMenu)
            {
                Engine.OpenCustomMaps();
                // Single requires exactly one map in the panel, the starter map. The one-second
                // run lets the map's details appear before Edit is looked up.
                Object.FindObjectsOfType<CustomMapButton>().Single().GetComponent<Button>().Press();
                EngineLoop.Run(1);
                Object.FindObjectsOfType<Button>().Single(b => b.name == "Edit").Press();
            }
            else
            {
                if (map == null)
                {
                    SceneManager.LoadScene(1);
                    // One frame in the menu scene lets it write the starter map, which Reload then
                    // reads back.
                    EngineLoop.Step(EngineLoop.FrameTime);
                    map = Reload();
                    map.ResetLastSavePath();
                }
                // The editor scene reads the map to open from this static when it loads.
                EditorMapLoader.customMapToLoad = map;
                SceneManager.LoadScene(3);
            }
            // The loop waits up to 300 frames for both the editor scene and its root to become
            // active. If they never do, the caller's later checks fail instead.
            for (int i = 0; i < 300 && !(SceneManager.GetActiveScene().buildIndex == 3 && E.root.activeInHierarchy); i++)
                EngineLoop.Step(EngineLoop.FrameTime);
            EngineLoop.Run(0.1f);
            return E;
        }

        static void Key(params string[] keys)
        {
            // All keys are pressed before the single frame step and released in reverse order, so
            // "ctrl", "copy" acts as a chord with ctrl held.
            foreach (string k in keys) Scenes.Action(k).Press();
            foreach (string k in keys.Reverse()) Scenes.Action(k).Release();
            EngineLoop.Step(EngineLoop.FrameTime);
        }

        static T Ui<T>(string path) => E.canvas.Find(path).GetComponent<T>();
        static void Click(string path) { Ui<Button>(path).Press(); EngineLoop.Step(EngineLoop.FrameTime); }
        /// <summary>
        /// The field is cleared first so the typed text replaces the old value, and Submit runs the
        /// field's end-of-edit handling.
        /// </summary>
        static void Enter(string path, string text) { var f = Ui<TMP_InputField>(path); f.text = ""; f.Type(text); f.Submit(); }
        /// <summary>
        /// Sorted by time, so index 0 is the earliest note on that side.
        /// </summary>
        static List<TimelineNote> Side(NoteSide side) => E.timeline.notes.Where(n => n.side == side).OrderBy(n => n.time).ToList();
        /// <summary>
        /// Times are in milliseconds and must match exactly. Returns null when no note is there and
        /// throws if two notes share that side and time.
        /// </summary>
        static TimelineNote At(NoteSide side, float ms) => E.timeline.notes.SingleOrDefault(n => n.side == side && n.time == ms);

        static void Seek(float seconds) { E.editor.SnapToTime(seconds); EngineLoop.Step(EngineLoop.FrameTime); }

        /// <summary>Points at the timeline at that time, with the host's command: at a note's height (right 0.5, left 1.5), or below the line.</summary>
        static void MouseAt(NoteSide side, float ms, bool below = false)
        {
            // Pointing below the line gives -0.5 whatever the side, because that is where a right
            // click adds a left note.
            float height = below ? -0.5f : side == NoteSide.Right ? 0.5f : 1.5f;
            // TimeToPos takes seconds after the song offset, so 1500 ms with offset 0 becomes 1.5.
            // Invariant formatting keeps a '.' decimal point even while a test changes the
            // culture.
            Program.Run(System.FormattableString.Invariant($"point SongEditor/Timeline {E.timeline.TimeToPos(ms * 0.001f - E.timeline.songOffset).x} {height}"));
        }

        /// <summary>A right click on the timeline: above the line adds a right note, below it a left one.</summary>
        static void RightClick(NoteSide side, float ms)
        {
            MouseAt(side, ms, side == NoteSide.Left);
            Key("addnote");
        }

        /// <summary>The saved map, read back from its file.</summary>
        internal static CustomSong Reload()
        {
            var song = ScriptableObject.CreateInstance<CustomSong>();
            // Exactly one .song file must exist across the map folders. Single throws if there are
            // none or several.
            song.Load(Directory.GetDirectories(CustomSongsLoader.mainFolderPath).SelectMany(d => Directory.GetFiles(d, "*.song")).Single());
            return song;
        }

        [Fact]
        public void AMapWhoseAssetsFailToLoadShowsTheErrorThenTheMenu()
        {
            Engine.Start();
            SceneManager.LoadScene(1);
            EngineLoop.Step(EngineLoop.FrameTime);
            EditorMapLoader.customMapToLoad = Reload();
            // With no audio file name, loading the map's assets fails.
            EditorMapLoader.customMapToLoad.audioFileName = null; // a song file without its audio file's name
            SceneManager.LoadScene(3);
            EngineLoop.Run(1);
            Assert.True(E.loader.transform.Find("Error").gameObject.activeSelf);
            EngineLoop.Run(6);
            // About six seconds after the error shows, the editor returns to the menu, scene 1.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void OpensTheMapFromTheCustomMapsPanelAndPlaysPausesSeeksAndChangesSpeed()
        {
            Open(fromMenu: true);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(13, Side(NoteSide.Right).Count);
            Assert.Equal(2500, Side(NoteSide.Left)[0].time);
            Assert.Equal(120, E.editor.bpm);

            Key("space");
            EngineLoop.Run(1);
            Key("space");
            // Space toggles play. One second of play pauses at about 1 s, and the time stays there
            // while paused.
            Assert.InRange(E.editor.ManagerTime, 1, 1.05f);
            EngineLoop.Run(1);
            Assert.InRange(E.editor.ManagerTime, 1, 1.05f);
            Program.Run("slide SongSlider 0.5");
            Key("space");
            EngineLoop.Run(0.5f);
            // The slider's midpoint seeks to 8.5 s, and half a second of play reaches about 9 s.
            Assert.InRange(E.editor.ManagerTime, 9, 9.05f);
            Key("space");

            Key("scrolldown");
            // Scrolling snaps to the beat grid: at 120 bpm one beat is 0.5 s, so from just past 9
            // s it lands on 9.5 s.
            Assert.Equal(9.5f, E.editor.TimelineTime, 3);
            Key("alt", "scrollup");
            Key("scrolldown");
            // After alt with scrollup the step is 0.25 s, so the next scrolldown goes from 9.5 s
            // to 9.75 s.
            Assert.Equal(9.75f, E.editor.TimelineTime, 3);
            float zoom = E.timeline.barWidth;
            Key("ctrl", "scrollup");
            Assert.Equal(zoom + 1, E.timeline.barWidth);

            Assert.Equal(5, E.speed.options.Count);
            E.speed.Choose(2);
            EngineLoop.Run(1);
            Assert.True(E.editor.paused);
            // Changing the speed leaves the editor paused at the same time.
            Assert.Equal(9.75f, E.editor.ManagerTime, 3);
            Key("space");
            EngineLoop.Run(2);
            Assert.Equal(0.5f, E.time.SongPitch);
            // At pitch 0.5, two seconds of play advance the song by one second, from 9.75 s to
            // about 10.75 s.
            Assert.InRange(E.editor.ManagerTime, 10.7f, 10.77f);

            Click("TopBar/Stop");
            Assert.Equal(0, E.editor.TimelineTime);
            Assert.Equal(0, E.time.GetCurrentAudioTime(), 3);
        }

        [Fact]
        public void PlacesEditsMovesCopiesAndDeletesNotesOnBothDiscsWithUndoAndRedo()
        {
            Open();
            Seek(1);
            Click("Notes/NoteInsert/AddLeft");
            RightClick(NoteSide.Right, 1000);
            Ui<TMP_Dropdown>("Notes/NoteSettings/Type").Choose(1);
            Assert.Equal(NoteType.Reverse, At(NoteSide.Right, 1000).type);

            RightClick(NoteSide.Left, 500);
            Ui<TMP_Dropdown>("Notes/NoteSettings/Type").Choose(2);
            Assert.Equal(NoteType.HoldStart, At(NoteSide.Left, 500).type);
            // Making the note at 500 ms a hold start turns the next left note, the one added at 1
            // s, into its hold end.
            Assert.Equal(NoteType.HoldEnd, At(NoteSide.Left, 1000).type);

            Ui<Toggle>("Notes/NoteSettings/Color(Clone)").Press();
            EngineLoop.Step(EngineLoop.FrameTime);
            Ui<TMP_InputField>("Notes/NoteSettings/Time(Clone)").Type("45\n");
            Assert.True(At(NoteSide.Left, 500).overrideAngle);
            Assert.Equal(45, At(NoteSide.Left, 500).newAngle);
            var angle = Ui<TMP_InputField>("Notes/NoteSettings/Time(Clone)");
            angle.ActivateInputField();
            angle.text = "";
            // The characters are typed one per frame so the field handles each of them before
            // Submit.
            foreach (char c in "-7.5") { angle.Type(c.ToString()); EngineLoop.Step(EngineLoop.FrameTime); }
            angle.Submit();
            Assert.Equal(-7.5f, At(NoteSide.Left, 500).newAngle);

            // drag the right note from 1 s to 1.5 s
            MouseAt(NoteSide.Right, 1000);
            Scenes.Action("select").Press();
            // Select is held for 0.3 s on the note before the pointer moves, then released at 1.5
            // s to drop it there.
            EngineLoop.Run(0.3f);
            MouseAt(NoteSide.Right, 1500);
            EngineLoop.Step(EngineLoop.FrameTime);
            Scenes.Action("select").Release();
            EngineLoop.Step(EngineLoop.FrameTime);
            Assert.NotNull(At(NoteSide.Right, 1500));

            // copy it to 2.5 s, then delete the copy, undo and redo
            Key("ctrl", "copy");
            Seek(2.5f);
            Key("ctrl", "paste");
            Assert.Equal(NoteType.Reverse, At(NoteSide.Right, 2500).type);
            Key("delete");
            Assert.Null(At(NoteSide.Right, 2500));
            Key("ctrl", "undo");
            Assert.NotNull(At(NoteSide.Right, 2500));
            Key("ctrl", "redo");
            Assert.Null(At(NoteSide.Right, 2500));
            // The starter map has 13 notes per side. Right: 13 plus the moved note is 14, with the
            // pasted copy gone after the redo. Left: 13 plus the notes at 1 s and 500 ms is 15.
            Assert.Equal(14, Side(NoteSide.Right).Count);
            Assert.Equal(15, Side(NoteSide.Left).Count);
        }

        [Fact]
        public void SavedNotesEventsAndSettingsReloadAsPlacedOnTheSameDiscsAndAreListed()
        {
            Open();
            Seek(1);
            Click("Notes/NoteInsert/AddLeft");
            RightClick(NoteSide.Right, 1500);
            Seek(1.5f);
            Click("Notes/EventInsert/InsertEvent");
            Ui<Toggle>("Notes/EventSettings/Special").Press();
            Enter("Notes/EventSettings/ColorGroup/R", "200");
            Ui<Toggle>("Notes/EventSettings/Particles").Press();
            Ui<TMP_Dropdown>("Notes/EventSettings/ParticlesGroup/ParticleType").Choose(1);
            Click("Tabs/SetupTab");
            Enter("Setup/Title", "Edited");
            Enter("Setup/RotationSpeed", "90");
            Click("TopBar/Save");

            CustomSong saved = Reload();
            Assert.Equal("Edited", saved.DisplayName);
            Assert.Equal(90, saved.difficultySettings.rotationSpeed);
            Assert.Contains(saved.leftDiscNotes, n => n.time == 1000);
            Assert.Contains(saved.rightDiscNotes, n => n.time == 1500);
            Assert.Contains(saved.rightDiscNotes, n => n.time == 2000);
            // 13 starter notes per side, plus the left note at 1 s and the right note at 1.5 s.
            Assert.Equal(14 + 14, saved.leftDiscNotes.Length + saved.rightDiscNotes.Length);
            SongEvent e = saved.songEvents.Single(x => x.time == 1500);
            Assert.True(e.specialSection && e.particles && e.colorChange);
            // The red channel typed as 200 of 255 is stored as a 0 to 1 fraction.
            Assert.Equal(200 / 255f, e.colorChangeEvent.color.r, 3);
            Assert.Equal("Fireworks", e.particlesEvent.particles.name);

            Click("TopBar/Back");
            EngineLoop.Run(1);
            Scenes.Menu.mainMenu.GoToPackSelection();
            EngineLoop.Run(1);
            Scenes.Menu.packModeSwitcher.GoToCustomSongs();
            EngineLoop.Run(2);
            // The custom songs list reads the saved title, so the rename shows outside the editor
            // too.
            Assert.Equal("Edited", Object.FindObjectsOfType<CustomMapButton>().Single().assignedSong.DisplayName);
        }

        [Fact]
        public void TimingPointSetsTheBeatsTheMetronomeTicksOn()
        {
            Open();
            Click("Tabs/TimingTab");
            Seek(1.25f);
            Click("Timing/Add");
            Enter("Timing/Bpm", "100");
            Assert.Equal(new[] { 0f, 1250f }, E.editor.song.timingPoints.Select(p => p.time));
            Assert.Equal(100, E.editor.song.timingPoints[1].bpm);

            // a tick starts the metronome's count since the last beat again
            var sinceBeat = typeof(Metronome).GetField("timeSinceLastBeat", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var ticks = new List<float>();
            Seek(0.8f);
            Key("space");
            float last = 0;
            for (int i = 0; i < 200; i++)
            {
                EngineLoop.Step(EngineLoop.FrameTime);
                float since = (float)sinceBeat.GetValue(E.metronome);
                if (since < last) ticks.Add((float)E.time.GetCurrentAudioTime());
                last = since;
            }
            // 120 bpm from 0 s, then 100 bpm (0.6 s beats) from the marker at 1.25 s
            float[] beats = { 1.0f, 1.85f, 2.45f, 3.05f, 3.65f };
            Assert.Equal(beats.Length, ticks.Count);
            // Each tick must come at or up to 0.02 s after its expected beat.
            for (int i = 0; i < beats.Length; i++) Assert.InRange(ticks[i] - beats[i], 0, 0.02f);

            // a marker moved past the next one is found after it
            Seek(2.5f);
            Click("Timing/Add");
            // Seeking back to 1.25 s makes the first marker current, so the time field edits that
            // marker and moves it to 3 s.
            Seek(1.25f);
            Enter("Timing/TimingTime", "3000");
            Assert.Equal(new[] { 0f, 2500f, 3000f }, E.editor.song.timingPoints.Select(p => p.time));
            Seek(2.7f);
            // At 2.7 s the current marker is the one at 2.5 s, because the moved marker now sorts
            // after it.
            Assert.Equal(2500f, E.timingPoints.currentTimingPoint.time);
        }

        [Fact]
        public void CtrlClickWithNothingSelectedBoxSelectsThatNoteForCopying()
        {
            Open();
            // Ctrl is held across the select click so the click box-selects instead of making a
            // plain selection.
            Scenes.Action("ctrl").Press();
            MouseAt(NoteSide.Right, 2000);
            Key("select");
            Scenes.Action("ctrl").Release();
            Assert.Equal(new[] { At(NoteSide.Right, 2000) }, E.timeline.boxSelectedNotes);
            Key("ctrl", "copy");
            Seek(2.5f);
            Key("ctrl", "paste");
            Assert.NotNull(At(NoteSide.Right, 2500));
        }

        [Fact]
        public void PreviewDiscAndBackgroundFollowAnOverrideAngleAndTheColourEventTime()
        {
            Open();
            // the note after an override angle turns on from that angle
            TimelineNote note = At(NoteSide.Right, 3000);
            (note.overrideAngle, note.newAngle) = (true, 45);
            EngineLoop.Step(EngineLoop.FrameTime);
            var preview = E.root.transform.Find("RightPreview").GetComponent<EditorPreviewDisc>();
            // The preview's per-note angles are private, so the dictionary is read by reflection.
            var angles = (Dictionary<TimelineNote, float>)typeof(EditorPreviewDisc)
                .GetField("anglesFromFirst", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(preview);
            // The note at 4 s turns 120 degrees from the 45 degrees set on the note at 3 s.
            Assert.Equal(120, System.Math.Abs(angles[At(NoteSide.Right, 4000)] - 45), 3);

            // before the only colour change (at 2 s, kept), with another event, the start colour stays
            Color start = E.camera.backgroundColor;
            E.timeline.songEvents.Single().colorChangeEvent.oneShot = false;
            Seek(3);
            Click("Notes/EventInsert/InsertEvent");
            Ui<Toggle>("Notes/EventSettings/Color").Press();
            Seek(0.5f);
            EngineLoop.Run(1);
            Assert.Equal(start.ToString(), E.camera.backgroundColor.ToString());
        }

        [Fact]
        public void SetupPreviewTimeReadsTheLocaleAndAnOffsetChangeMovesTheWaveformByTheChange()
        {
            Open();
            Click("Tabs/SetupTab");
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // German formatting uses a comma as the decimal separator. The finally block
                // restores the culture so no later test depends on it.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Enter("Setup/PreviewTime", "12,5");
                Assert.Equal(12.5f, E.editor.currentMetaData.PreviewTimeSeconds, 3);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

            var waveform = Ui<RectTransform>("Waveform");
            float x = waveform.anchoredPosition.x;
            Enter("Setup/Offset", "100");
            Click("Setup/Apply");
            Assert.NotEqual(x, waveform.anchoredPosition.x);
            Enter("Setup/Offset", "0");
            Click("Setup/Apply");
            // Setting the offset back to 0 puts the waveform back where it was, so it moves by the
            // change and not by the absolute offset.
            Assert.Equal(x, waveform.anchoredPosition.x, 3);
        }

        [Fact]
        public void NewAndClonedDifficultiesAreSavedAndSelectable()
        {
            Open();
            Click("Tabs/SetupTab");
            Click("Setup/NewDifficulty");
            // A new difficulty starts with an empty timeline.
            Assert.Empty(E.timeline.notes);
            Click("Tabs/NotesTab");
            Seek(1);
            Click("Notes/NoteInsert/AddLeft");
            Click("TopBar/Save");
            Click("Tabs/SetupTab");
            Click("Setup/CloneDifficulty");

            CustomSong saved = Reload();
            // The file already holds the clone, so cloning wrote the map without another Save
            // press. Both additional difficulties carry the left note at 1 s.
            Assert.Equal(new[] { "Normal", "Normal clone" }, saved.additionalDifficulties.Select(d => d.DifficultyName));
            Assert.All(saved.additionalDifficulties, d => Assert.Equal(1000, d.LeftDiscNotes.Single().time));
            // The main difficulty keeps its 26 starter notes, 13 per side.
            Assert.Equal(26, saved.leftDiscNotes.Length + saved.rightDiscNotes.Length);

            E.setupPanel.Find("Difficulties").GetChild(1).GetComponent<Button>().Press();
            // Pressing the second difficulty button brings back a timeline with the main
            // difficulty's 26 notes.
            Assert.Equal(26, E.timeline.notes.Count);
        }

        [Fact]
        public void SaveWithoutTitleOrNotesIsRefusedWithItsMessage()
        {
            Open();
            Click("Tabs/SetupTab");
            Enter("Setup/Title", "");
            Click("TopBar/Save");
            Assert.Contains("can't be empty", E.canvas.Find("SavePrompt").GetComponent<TMP_Text>().text);
            Enter("Setup/Title", "Emptied");
            Click("Tabs/NotesTab");
            Click("Notes/NoteInsert/ClearAll");
            Click("TopBar/Save");
            Assert.Contains("Map has no notes!", E.canvas.Find("SavePrompt").GetComponent<TMP_Text>().text);
            // Both refused saves left the file with its original title.
            Assert.Equal("Sample", Reload().DisplayName);
        }

        [Fact]
        public void PlaytestPlaysTheEditedMapInScene4AndReturnsToTheEditor()
        {
            Open();
            Seek(1);
            Click("Notes/NoteInsert/AddRight");
            // Auto play lets the play-test reach the end without input.
            GameModifiers.Auto = true;
            Click("TopBar/Playtest");
            EngineLoop.Run(1);
            Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
            Assert.Contains(Scenes.Play.time.song.rightDiscNotes, n => n.time == 1000);
            // Steps frames until the play scene ends or the frame limit is reached. The checks
            // below then expect the editor back with the added note still in place.
            for (int i = 0; i < 60 * 30 && SceneManager.GetActiveScene().buildIndex == 4; i++) EngineLoop.Step(EngineLoop.FrameTime);
            EngineLoop.Run(1);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.True(E.root.activeInHierarchy);
            Assert.NotNull(At(NoteSide.Right, 1000));
        }
    }
}
