/*
 * Tests the menu's custom maps panel end to end against real files in the data folder that
 * Engine.Start returns. WriteMap writes maps through the game's own CustomSong.Save. Each test
 * then opens the panel, presses buttons found by GameObject name, and reads results from the
 * listed CustomMapButtons and from named labels. Workshop items are registered with
 * SteamUGC.AddItem from a folder moved out of the custom maps, so only the game's sync can bring
 * them back under _WorkshopSongs. EngineLoop.Run after a press lets the menu's waits and scene
 * loads finish before the next check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Newtonsoft.Json.Linq;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityTemplateProjects;
using Xunit;

namespace Game.Tests
{
    /// <summary>The custom maps panel of the menu: maps on disk, search, details, play, delete, create, Workshop, osu! import.</summary>
    [Collection("engine")]
    public class CustomMapsTests
    {
        /// <summary>
        /// Audio in the test output folder; WriteMap also copies thumb.png from the same folder, so
        /// both files must be there.
        /// </summary>
        static readonly string SampleAudio = Path.Combine(AppContext.BaseDirectory, "SampleMap", "audio.wav");

        /// <summary>
        /// Each time in milliseconds becomes one Normal note; Notes() with no times gives an empty
        /// disc.
        /// </summary>
        static Note[] Notes(params float[] ms) => ms.Select(t => new Note { time = t, type = NoteType.Normal }).ToArray();

        /// <summary>Writes a map through the game's own Save, with the sample audio; extra difficulties are (name, right, left).</summary>
        static CustomSong WriteMap(string title, string artist, string mapper, Note[] right, Note[] left, params (string name, Note[] right, Note[] left)[] extra)
        {
            var song = ScriptableObject.CreateInstance<CustomSong>();
            song.DisplayName = title; song.Artist = artist; song.mapperName = mapper; song.DifficultyName = "Normal";
            song.songFileName = title + ".song"; song.audioFileName = "audio.wav"; song.bpm = 120;
            song.difficultySettings = new DifficultySettings { noteAppearTime = 1.2f, rotationSpeed = 120 };
            song.rightDiscNotes = right; song.leftDiscNotes = left;
            song.songEvents = new SongEvent[0]; song.specialSections = new SpecialSection[0]; song.breaks = new List<Break>();
            // Each extra difficulty reuses the main difficulty's settings object, with empty
            // events and special sections and an empty break list.
            song.additionalDifficulties = extra.Select(d => new CustomSong.DifficultyData
            {
                DifficultyName = d.name, DifficultySettings = song.difficultySettings, RightDiscNotes = d.right, LeftDiscNotes = d.left,
                SongEvents = new SongEvent[0], SpecialSections = new SpecialSection[0], Breaks = new List<Break>(),
            }).ToList();
            song.ResetLastSavePath();
            song.Save();
            // The copies follow Save, since their target folder must already exist; File.Copy
            // throws if a target file exists, so each map is written once.
            File.Copy(SampleAudio, song.audioPath);
            File.Copy(Path.Combine(Path.GetDirectoryName(SampleAudio), "thumb.png"), Path.Combine(song.folderPath, "thumb.png"));
            return song;
        }

        static void WriteTwoMaps()
        {
            // Pulse has 3 + 3 notes in Normal and 6 + 6 in Hard, its last Hard note at 7500 ms;
            // Drift has only Normal, with 2 + 1.
            WriteMap("Pulse", "Synth", "alice", Notes(3000, 5000, 7000), Notes(4000, 6000, 8000),
                ("Hard", Notes(2000, 3000, 4000, 5000, 6000, 7000), Notes(2500, 3500, 4500, 5500, 6500, 7500)));
            WriteMap("Drift", "Waves", "bob", Notes(2000, 4000), Notes(3000));
        }

        static void Reopen()
        {
            // Going to the pack select and back rebuilds the list, which also reruns the Workshop
            // sync; the waits let both switches finish.
            Scenes.Menu.packModeSwitcher.GoToPackSelect();
            EngineLoop.Run(1);
            Scenes.Menu.packModeSwitcher.GoToCustomSongs();
            EngineLoop.Run(2);
        }

        /// <summary>
        /// First component of type T on a GameObject with that name; First throws when there is
        /// none, which fails the test.
        /// </summary>
        static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => c.gameObject.name == name);
        static string TextOf(string name) => Find<TextMeshProUGUI>(name).text;
        /// <summary>
        /// Display names of the map buttons present, so a filtered-out or deleted map drops out of
        /// the result.
        /// </summary>
        static string[] Listed() => UnityEngine.Object.FindObjectsOfType<CustomMapButton>().Select(b => b.assignedSong.DisplayName).ToArray();

        static void Select(string title)
        {
            // Presses the map's button and waits a second for its details to fill in.
            UnityEngine.Object.FindObjectsOfType<CustomMapButton>().First(b => b.assignedSong.DisplayName == title).GetComponent<Button>().Press();
            EngineLoop.Run(1);
        }

        /// <summary>
        /// Presses a button found by name, then waits half a second for whatever it starts.
        /// </summary>
        static void Click(string name) { Find<Button>(name).Press(); EngineLoop.Run(0.5f); }

        [Fact]
        public void FirstRunWritesTheStarterMapAndListsIt()
        {
            // No CustomSongs folder exists yet, so opening the panel counts as a first run.
            string data = Engine.Start();
            MenuCustomSongsPanel panel = Engine.OpenCustomMaps();

            // Map folders are named "Artist Title (mapper)", as Nova Orbit (dave) is for Orbit by
            // Nova mapped by dave.
            string folder = Path.Combine(data, "CustomSongs", "Metronome Sample (sample)");
            Assert.Equal("Sample", (string)JObject.Parse(File.ReadAllText(Path.Combine(folder, "Sample.song")))["DisplayName"]);
            var cover = new Texture2D(1, 1);
            // LoadImage returns true only when the bytes decode as an image.
            Assert.True(cover.LoadImage(File.ReadAllBytes(Path.Combine(folder, "thumb.png"))));
            AudioClip audio = UnityEngine.Networking.AudioDecoder.Decode(File.ReadAllBytes(Path.Combine(folder, "audio.wav")), AudioType.WAV, "audio");
            // The written WAV decodes to as many samples as the built-in sample song's clip.
            Assert.Equal(Scenes.SampleSong().clip.samples, audio.samples);
            Assert.Equal(new[] { "Sample" }, panel.loadedSongs.Select(s => s.DisplayName));
        }

        [Fact]
        public void ListShowsMapsFromDiskSortedByFolderAndSkipsMisnamedSongFiles()
        {
            Engine.Start();
            // Creating the folder first keeps the starter map out of the list, since it is written
            // only on a first run.
            Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
            WriteTwoMaps();
            CustomSong zeta = WriteMap("Zeta", "Alpha", "zoe", Notes(1000), Notes(2000));
            // A second .song file named Copy.song sits beside Zeta.song in Zeta's folder; it must
            // not add another listed map.
            File.Copy(zeta.FilePath, Path.Combine(zeta.folderPath, "Copy.song"));

            MenuCustomSongsPanel panel = Engine.OpenCustomMaps();

            // The folder names sort as Alpha Zeta (zoe), Synth Pulse (alice), Waves Drift (bob),
            // which gives this order rather than an order by title.
            Assert.Equal(new[] { "Zeta", "Pulse", "Drift" }, panel.loadedSongs.Select(s => s.DisplayName));
            Assert.Equal(3, Listed().Length);
            // Each listed map has read its thumb.png.
            Assert.All(panel.loadedSongs, s => Assert.True(s.Thumbnail != null));
        }

        [Fact]
        public void SavedMapLoadsBackWithItsDifficultiesAndARenameMovesItsFolder()
        {
            Engine.Start();
            CustomSong map = WriteMap("Pulse", "Synth", "alice", Notes(3000), Notes(4000), ("Hard", Notes(1000, 2000), Notes(1500)));
            // Index 0 selects the first extra difficulty, Hard, so the new notes below replace
            // Hard's, while the file keeps Normal as its main difficulty.
            map.ChangeDifficulty(0);
            map.rightDiscNotes = Notes(1000, 2000, 2500);
            map.Save();

            var loaded = ScriptableObject.CreateInstance<CustomSong>();
            loaded.Load(map.FilePath);
            Assert.Equal("Normal", loaded.DifficultyName);
            Assert.Equal(new[] { 3000f }, loaded.rightDiscNotes.Select(n => n.time));
            Assert.Equal("Hard", loaded.additionalDifficulties[0].DifficultyName);
            Assert.Equal(new[] { 1000f, 2000f, 2500f }, loaded.additionalDifficulties[0].RightDiscNotes.Select(n => n.time));
            // After saving, the map in memory still shows Hard's edited notes.
            Assert.Equal(new[] { 1000f, 2000f, 2500f }, map.rightDiscNotes.Select(n => n.time));

            string oldFolder = map.folderPath;
            map.DisplayName = "Pulse II";
            map.Save();
            // Renaming and saving moves the whole folder, audio included, from the old name to the
            // new one.
            Assert.False(Directory.Exists(oldFolder));
            Assert.True(File.Exists(Path.Combine(map.folderPath, "audio.wav")));
        }

        [Fact]
        public void SearchKeepsMapsWithEveryWordInTheTitleArtistMapperOrADifficultyName()
        {
            Engine.Start();
            Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
            WriteTwoMaps();
            MenuCustomSongsPanel panel = Engine.OpenCustomMaps();
            var search = Find<TMP_InputField>("Search");

            // Each word must occur, in any case, inside one field. "pu lse" finds both parts in
            // the title Pulse, but "synth pulse" finds nothing, because Synth is the artist and
            // Pulse the title.
            foreach (var (text, expected) in new[] { ("puls", "Pulse"), ("WAVES", "Drift"), ("bob", "Drift"), ("hard", "Pulse"), ("pu lse", "Pulse"), ("synth pulse", "") })
            {
                search.text = text;
                Assert.Equal(expected, string.Join(",", Listed()));
            }
            // A blank search filters nothing out.
            search.text = " ";
            Assert.Equal(2, Listed().Length);
        }

        [Fact]
        public void DetailsShowTheChosenDifficultyAndAMapWithoutNotesCannotBePlayed()
        {
            Engine.Start();
            Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
            WriteTwoMaps();
            WriteMap("Silence", "Quiet", "carol", Notes(), Notes());
            WriteMap("Steps", "Quiet", "carol", Notes(2000), Notes(), ("Easy", Notes(1000, 2000), Notes()), ("Hard", Notes(1000, 1500, 2000), Notes()),
                ("Expert", Notes(1000, 1200, 1400, 1600), Notes()));
            Engine.OpenCustomMaps();

            Select("Pulse");
            // 0:08 matches Pulse's last Normal note at 8000 ms, not its 17 s audio.
            Assert.Equal("Length: 0:08", TextOf("Length"));
            Assert.Equal("Bpm: 120", TextOf("Bpm"));
            Assert.Equal(new[] { "Normal", "Hard" }, new[] { "Difficulty1", "Difficulty2" }.Select(b => Find<Button>(b).GetComponentInChildren<TextMeshProUGUI>().text));
            Click("Difficulty2");
            Assert.Equal("Hard", TextOf("DifficultyName"));
            Assert.Equal("Note Count: 12", TextOf("NoteCount"));
            // Hard's 12 notes over 7.5 s, the time of its last note, give 12 / 7.5 = 1.6.
            Assert.Equal("Note Density: 1.6", TextOf("NoteDensity"));
            Select("Steps");
            // The buttons follow the file's order with Normal first; choosing another map shows
            // its first difficulty, and Steps' Normal has one note.
            Assert.Equal(new[] { "Normal", "Easy", "Hard", "Expert" }, Enumerable.Range(1, 4).Select(i => Find<Button>("Difficulty" + i).GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.Equal("Note Count: 1", TextOf("NoteCount"));

            Select("Silence");
            // Silence has no notes on either disc, so Play is not interactable, and pressing it
            // leaves the menu, scene 1, active.
            Assert.False(Find<Button>("Play").interactable);
            Click("Play");
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void PlayedDifficultyRunsInSceneTwoAndItsScoreShowsOnTheLeaderboardTab()
        {
            Engine.Start();
            Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
            WriteTwoMaps();
            Engine.OpenCustomMaps();
            Select("Pulse");
            Click("Difficulty2");
            // The Player is made before Play without loading a scene; it is pointed at the play
            // scene once that has loaded.
            using var player = new Player(loadScene: false);
            Click("Play");
            EngineLoop.Run(1);
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
            player.Scene = Scenes.Play;
            Assert.Equal("Hard", player.Scene.time.song.DifficultyName);
            // The 17 s of the sample audio, checked to one decimal place.
            Assert.Equal(17f, player.Scene.time.song.clip.length, 1);
            player.PlayMap();
            player.Frames(8);
            // All 12 Hard notes are hit Perfect.
            Assert.Equal(12, player.Judgements.Count(j => j.judgement == Judgement.Perfect));

            SceneManager.LoadScene(1);
            EngineLoop.Run(3);
            // Back in the menu, the panel reopens in custom maps mode, so the map can be selected
            // again at once.
            Assert.Equal(PackSelectionModeSwitcher.SelectionMode.CustomSongs, Scenes.Menu.packModeSwitcher.currentMode);
            Select("Pulse");
            Click("Difficulty2");
            Find<Toggle>("LeaderboardsTab").Press();
            EngineLoop.Run(0.5f);
            Assert.Equal("Difficulty: Hard", TextOf("Difficulty"));
            // The perfect run shows 10 000 000, grouped by spaces; Normal was never played, so its
            // first score line is empty.
            Assert.Equal("10 000 000", Find<MenuScoreDisplay>("Score1").transform.Find("Main/Score").GetComponent<TextMeshProUGUI>().text);
            Click("Difficulty1");
            Assert.Equal("", Find<MenuScoreDisplay>("Score1").transform.Find("Main/Score").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void DeleteAsksFirstThenRemovesTheFolder()
        {
            Engine.Start();
            Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
            WriteTwoMaps();
            Engine.OpenCustomMaps();
            Select("Pulse");
            string folder = Scenes.Menu.customMaps.selectedSong.folderPath;

            Click("Delete");
            // The first Delete only opens the confirmation popup; Cancel leaves the folder in
            // place.
            Assert.True(Find<SkinPurchasePopup>("DeletePopup").gameObject.activeSelf);
            Click("Cancel");
            Assert.True(Directory.Exists(folder));

            Click("Delete");
            Click("Confirm");
            EngineLoop.Run(2);
            Assert.False(Directory.Exists(folder));
            Assert.Equal(new[] { "Drift" }, Listed());
            // No difficulty button is left, so the deleted map's details were cleared.
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.name.StartsWith("Difficulty"));
        }

        [Fact]
        public void DeletingAWorkshopMapSparesTheMapSelectedDuringItsWait()
        {
            string data = Engine.Start();
            SteamUGC.AddItem("Orbit", Upload(data, "Orbit"));
            CustomSong drift = WriteMap("Drift", "Waves", "bob", Notes(2000), Notes(3000));
            Engine.OpenCustomMaps();
            Select("Orbit");
            Click("Delete");
            // Confirm is pressed without Click's half-second wait, so Drift is selected while the
            // Workshop map's deletion is still pending.
            Find<Button>("Confirm").Press();
            EngineLoop.Run(0.1f);
            Select("Drift");
            EngineLoop.Run(2);
            Assert.True(Directory.Exists(drift.folderPath));
            // Only the Workshop map is gone; Drift, chosen during the wait, keeps its folder and
            // stays listed.
            Assert.Equal(new[] { "Drift" }, Listed());
        }

        [Fact]
        public void ATitleWithASlashSavesFromTheEditorAndIsListed()
        {
            Engine.Start();
            CustomSong map = WriteMap("Night", "Duo", "erin", Notes(1000), Notes());
            // A "/" is a path separator in folder names, yet the editor save succeeds and the list
            // shows the full title.
            map.DisplayName = "Night/Day";
            map.SaveFromEditor();
            Engine.OpenCustomMaps();
            Assert.Equal(new[] { "Night/Day" }, Listed());
        }

        [Fact]
        public void CreateReplacesAnOlderBackupOfTheTempMap()
        {
            string data = Engine.Start();
            string temp = Path.Combine(data, "CustomSongs", "temp");
            // Both temp and an older temp_backup exist before Create; the check below shows temp's
            // contents replaced the old backup.
            Directory.CreateDirectory(temp + "_backup");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "notes.txt"), "last");
            Engine.OpenCustomMaps();
            SFB.StandaloneFileBrowser.NextPaths = new List<string> { SampleAudio };
            Click("Create");
            EngineLoop.Run(1);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("last", File.ReadAllText(Path.Combine(temp + "_backup", "notes.txt")));
        }

        [Fact]
        public void CreateCopiesTheChosenAudioIntoANewMapAndOpensTheEditor()
        {
            string data = Engine.Start();
            Engine.OpenCustomMaps();
            // A .txt path is refused: no temp map is made and the menu stays in scene 1.
            SFB.StandaloneFileBrowser.NextPaths = new List<string> { Path.ChangeExtension(SampleAudio, "txt") };
            Click("Create");
            Assert.False(Directory.Exists(Path.Combine(data, "CustomSongs", "temp")));
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);

            SFB.StandaloneFileBrowser.NextPaths = new List<string> { SampleAudio };
            // Pressed without waiting: the temp map and its audio are written at once, before the
            // editor, scene 3, loads during the run below.
            Find<Button>("Create").Press();
            string temp = Path.Combine(data, "CustomSongs", "temp");
            Assert.True(File.Exists(Path.Combine(temp, "temp.song")));
            Assert.Equal(File.ReadAllBytes(SampleAudio), File.ReadAllBytes(Path.Combine(temp, "audio.wav")));
            Assert.Equal(temp, EditorMapLoader.customMapToLoad.folderPath);
            Assert.Empty(EditorMapLoader.customMapToLoad.rightDiscNotes);
            EngineLoop.Run(1);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void WorkshopSyncCopiesSubscribedItemsAndRemovesUnsubscribedOnes()
        {
            string data = Engine.Start();
            Directory.CreateDirectory(CustomSongsLoader.mainFolderPath);
            WriteMap("Orbit", "Nova", "dave", Notes(1000), Notes(2000));
            string source = Path.Combine(data, "upload");
            // Moving the written folder out leaves the Workshop item as the map's only source.
            Directory.Move(Path.Combine(CustomSongsLoader.mainFolderPath, "Nova Orbit (dave)"), source);
            PublishedFileId_t item = SteamUGC.AddItem("Orbit", source);

            try
            {
                // Without the Steam client no sync runs and the list stays empty; finally restores
                // the flag for the rest of the test.
                SteamAPI.ClientRunning = false;
                Engine.OpenCustomMaps();
                Assert.Empty(Listed());
            }
            finally { SteamAPI.ClientRunning = true; }

            Reopen();
            // The sync copies the item under _WorkshopSongs, with the same folder name a local map
            // would get.
            string copy = Path.Combine(CustomSongsLoader.mainFolderPath, "_WorkshopSongs", "Nova Orbit (dave)");
            var song = ScriptableObject.CreateInstance<CustomSong>();
            song.Load(Path.Combine(copy, "Orbit.song"));
            Assert.True(song.downloadedFromWorkshop);
            // The copy records that it came from the Workshop, and from which item id.
            Assert.Equal(item.m_PublishedFileId, song.steamFileID);
            Assert.True(File.Exists(Path.Combine(copy, "audio.wav")));
            Assert.Equal(new[] { "Orbit" }, Listed());

            SteamUGC.UnsubscribeItem(item);
            Reopen();
            // After unsubscribing, the next reopen deletes the copy.
            Assert.False(Directory.Exists(copy));
            Assert.Empty(Listed());
        }

        /// <summary>Writes a map and moves its folder out of the custom maps, as the files of a Workshop item.</summary>
        static string Upload(string data, string title)
        {
            string folder = WriteMap(title, "Nova", "dave", Notes(1000), Notes(2000)).folderPath, source = Path.Combine(data, "upload-" + title);
            Directory.Move(folder, source);
            return source;
        }

        [Fact]
        public void WorkshopCopyIsRenewedOnlyWhenOlderThanTheItemsLastUpdate()
        {
            string data = Engine.Start();
            PublishedFileId_t item = SteamUGC.AddItem("Orbit", Upload(data, "Orbit"));
            // Where the item's installed song file lies: data/Workshop/<item id>/Orbit.song.
            string steamSong = Path.Combine(data, "Workshop", item.m_PublishedFileId.ToString(), "Orbit.song");
            string copy = Path.Combine(CustomSongsLoader.mainFolderPath, "_WorkshopSongs", "Nova Orbit (dave)"), mark = Path.Combine(copy, "mark");
            // With Steam's file two hours old, the first open makes the copy; the mark written
            // into it survives the reopen, so an up-to-date copy is kept as it is.
            File.SetLastWriteTime(steamSong, DateTime.Now.AddHours(-2));
            Engine.OpenCustomMaps();
            File.WriteAllText(mark, "");
            Reopen();
            Assert.True(File.Exists(mark));

            // Steam's files written after the item's update, the copy before it
            File.SetLastWriteTime(steamSong, DateTime.Now.AddHours(2));
            // The copy's song file now dates two hours back; the mark vanishing below shows the
            // copy was rebuilt.
            File.SetLastWriteTime(Path.Combine(copy, "Orbit.song"), DateTime.Now.AddHours(-2));
            Reopen();
            Assert.False(File.Exists(mark));
        }

        [Fact]
        public void ABrokenWorkshopSongFileOrCoverDoesNotStopTheList()
        {
            string data = Engine.Start();
            CustomSong drift = WriteMap("Drift", "Waves", "bob", Notes(2000), Notes(3000));
            // Drift's cover becomes unreadable text and the Workshop item's song file is cut-off
            // JSON; the list must still show Drift.
            File.WriteAllText(Path.Combine(drift.folderPath, "thumb.png"), "not an image");
            string bad = Directory.CreateDirectory(Path.Combine(data, "bad")).FullName;
            File.WriteAllText(Path.Combine(bad, "Bad.song"), "{");
            File.Copy(SampleAudio, Path.Combine(bad, "audio.wav"));
            SteamUGC.AddItem("Bad", bad);
            Engine.OpenCustomMaps();
            Assert.Equal(new[] { "Drift" }, Listed());
        }

        [Fact]
        public void OsuMapConvertsToNotesOnTheDiscsItsNewCombosPick()
        {
            string path = Path.Combine(Engine.Start(), "map.osu");
            // In the osu! format, a hit object's fourth field is its type: 1 a circle, 2 a slider,
            // 8 a spinner, plus 4 when it starts a new combo. So 5 and 6 start combos, and 12 is a
            // spinner that starts one.
            File.WriteAllText(path, string.Join("\n",
                "osu file format v14", "[Metadata]", "Title:Skyline", "Artist:Aurora", "Creator:erin", "Version:Insane",
                "[Difficulty]", "SliderMultiplier:1.4", "[TimingPoints]", "500,500,4,2,0,60,1,0",
                "[HitObjects]", "256,192,1000,5,0,0:0:0:0:", "300,192,1500,1,0,0:0:0:0:", "100,100,2000,6,0,B|200:100|300:100,2,140",
                "256,192,3500,1,0,0:0:0:0:", "256,192,4000,12,0,4500,0:0:0:0:", "256,192,5000,5,0,0:0:0:0:"));

            Song song = OsuConverter.Convert(path);

            Assert.Equal(("Skyline", "Aurora", "Insane"), (song.DisplayName, song.Artist, song.DifficultyName));
            // The timing point "500,500,..." gives an offset of 500 ms and a 500 ms beat, so 60000
            // / 500 = 120 bpm.
            Assert.Equal(500, song.firstBeatOffsetInMs);
            Assert.Equal(120f, song.bpm, 3);
            // The right disc gets 1000, 3500 and 5000, the left 1500 and the slider; the spinner
            // at 4000 yields no note.
            Assert.Equal(new[] { (1000f, NoteType.Normal), (3500f, NoteType.Normal), (5000f, NoteType.Normal) },
                song.rightDiscNotes.Select(n => (n.time, n.type)));
            // the slider goes back and forth: 140 px at 1.4 * 100 px a beat is one beat (500 ms), twice
            Assert.Equal(new[] { (1500f, NoteType.Normal), (2000f, NoteType.HoldStart), (3000f, NoteType.HoldEnd) },
                song.leftDiscNotes.Select(n => (n.time, n.type)));
        }

        [Fact]
        public void OpenFolderRunsTheDesktopOpener()
        {
            Engine.Start();
            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(SongFolderButton.OpenFolder));
        }
    }
}
