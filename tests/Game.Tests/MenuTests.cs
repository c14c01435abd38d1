/*
 * Drives the menu scenes the way a player would, through button presses, toggles, typed text and
 * simulated touches. EngineLoop is stepped after each action so the UI can react, and texts are
 * read back by transform path. LoadMenu starts the engine and loads scene 1; ToSongSelection
 * continues through the title, Play and the current pack. Some tests set static values on
 * Steamworks, GameJolt, Discord and UnityWebRequest to steer the menu, and the feedback test
 * restores its redirect afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shares the xUnit "engine" collection, so it never runs in parallel with EventTests.
    /// </summary>
    [Collection("engine")]
    public class MenuTests
    {
        static Scenes.MenuScene LoadMenu()
        {
            Engine.Start();
            SceneManager.LoadScene(1);
            EngineLoop.Run(1);
            return Scenes.Menu;
        }

        /// <summary>
        /// Transform.Find gives null for a wrong path, so a bad path fails the test with a
        /// NullReferenceException. The single frame after the press lets the handler's effects show
        /// before the next lookup.
        /// </summary>
        static void Click(Transform root, string path) { root.Find(path).GetComponent<Button>().Press(); EngineLoop.Run(1); }
        static string Text(Transform root, string path) => root.Find(path).GetComponent<TMP_Text>().text;

        static Scenes.MenuScene ToSongSelection()
        {
            Scenes.MenuScene m = LoadMenu();
            Click(m.title, "TitleButton");
            Click(m.title, "Buttons/Play");
            Click(m.packSelection, "Packs/CurrentPack");
            return m;
        }

        [Fact]
        public void FirstRunAsksNameThenEulaThenLoadsMenuAndLaterRunsGoStraightThere()
        {
            Engine.Start();
            // With no Steam client running, the intro asks for a nickname and then shows the EULA.
            Steamworks.SteamAPI.ClientRunning = false;
            SceneManager.LoadScene(0);
            EngineLoop.Run(3);
            var intro = UnityEngine.Object.FindObjectOfType<Intro>();
            Button next = UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == "Continue");
            // One character leaves Continue disabled, while two are accepted.
            intro.UpdateNickname("x");
            Assert.False(next.interactable);
            intro.UpdateNickname("xy");
            next.Press();
            UnityEngine.Object.FindObjectsOfType<Button>().Single(b => b.name == "Accept").Press();
            // Two frames after Accept, the menu scene is active and the typed name is stored.
            EngineLoop.Run(2);
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("xy", PlayerPreferences.Nickname);

            // second launch, with Steam: the persona name, no panels
            Steamworks.SteamAPI.ClientRunning = true;
            // The persona name is stored in lower case, as "someone".
            Steamworks.SteamFriends.PersonaName = "Someone";
            SceneManager.LoadScene(0);
            EngineLoop.Run(1);
            // After one frame neither panel exists, because the name came from Steam.
            Assert.Null(UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == "Continue" || b.name == "Accept"));
            EngineLoop.Run(2);
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("someone", PlayerPreferences.Nickname);
        }

        [Fact]
        public void WhileDiscordRunsThePresenceShowsTheMenuThenThePlayedSong()
        {
            // a process named Discord, as the client's: a copy of sleep
            string discord = Path.Combine(Path.GetTempPath(), "Discord");
            // Needs a Unix host with /bin/sleep; the copy runs for 60 s under the name Discord and
            // is killed in finally.
            File.Copy("/bin/sleep", discord, true);
            using Process client = Process.Start(discord, "60");
            try
            {
                Engine.Start();
                SceneManager.LoadScene(1);
                EngineLoop.Run(1);
                // Current may be null, and ?. turns that into a failed assertion instead of an
                // exception.
                Assert.Equal("In Menu", Discord.ActivityManager.Current?.Details);
                SceneManager.LoadScene(2);
                EngineLoop.Run(1);
                Assert.Equal("Playing Metronome - Sample", Discord.ActivityManager.Current?.Details);
            }
            finally { Process.GetProcessById(client.Id).Kill(); }
        }

        [Fact]
        public void PlayingTheSelectedSongComesBackToSongSelectionWithScoreAndStars()
        {
            // Emptied so the only global score shown afterwards is this run's, ranked 1.
            GameJolt.API.Scores.Clear();
            Scenes.MenuScene m = ToSongSelection();
            Assert.Equal("Sample", Text(m.songSelection, "Song/Info/Title"));
            m.songSelection.Find("Song/Play").GetComponent<Button>().Press();
            EngineLoop.Run(1);
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);

            // Wraps the play scene that is already loaded instead of loading it again.
            using var player = new Player(loadScene: false) { Scene = Scenes.Play };
            Assert.Same(Scenes.PackSong(), player.Scene.time.song);
            player.PlayMap();
            // Eight seconds after PlayMap the sample has ended and the end panel shows.
            player.Frames(8);
            Assert.True(player.Scene.endPanel.gameObject.activeInHierarchy);
            // Going back to scene 1 opens song selection rather than the title screen.
            TransitionManager.instance.LoadScene(1);
            EngineLoop.Run(1);

            m = Scenes.Menu;
            Assert.True(m.songSelection.gameObject.activeSelf);
            Assert.False(m.title.gameObject.activeSelf);
            Assert.Equal("5 / 5", Text(m.songSelection, "Stars/Count"));
            // The format groups digits in threes with spaces, so 1234567 shows as "1 234 567".
            Assert.Equal($"{Mathf.RoundToInt(UnityTemplateProjects.ScoreManager.score):## ### ###}", Text(m.songSelection, "Leaderboard/Local/Score1/Main/Score"));
            m.leaderboard.ShowScores(true);
            Assert.Equal("1.player", Text(m.songSelection, "Leaderboard/Global/Scores/GlobalScore1/Main/Name"));
        }

        [Fact]
        public void TogglingModsShowsScoreMultiplierAndModCount()
        {
            Scenes.MenuScene m = ToSongSelection();
            Scenes.Action("mods").Press();
            EngineLoop.Run(1);
            m.mods.transform.Find("SpeedUp").GetComponent<Toggle>().Press();
            m.mods.transform.Find("NoFail").GetComponent<Toggle>().Press();
            Assert.True(GameModifiers.Rapid && GameModifiers.NoFail);
            // Rapid with NoFail shows 0.72x, and Rapid alone shows 1.10x. The count text gives how
            // many mods are on.
            Assert.Equal("Score: 0.72x", Text(m.mods.transform, "ScoreMultiplier"));
            Assert.Equal("2", Text(m.songSelection, "ModsButton/CountText"));
            m.mods.transform.Find("NoFail").GetComponent<Toggle>().Press();
            Assert.Equal("Score: 1.10x", Text(m.mods.transform, "ScoreMultiplier"));
            Assert.Equal("1", Text(m.songSelection, "ModsButton/CountText"));
            // Turns the modifiers off again for anything else run before the next Engine.Start.
            GameModifiers.SetAll(false);
        }

        [Fact]
        public void MusicPlayerStartsAtTheFirstSongAfterAQueueResetToMinusOne()
        {
            Scenes.MenuScene m = LoadMenu();
            var other = ScriptableObject.CreateInstance<Song>();
            // A one-second mono clip: 44100 samples at 44100 Hz.
            other.clip = AudioClip.Create("other", 44100, 1, 44100, false);
            var pack = ScriptableObject.CreateInstance<MapPack>();
            pack.songs = new[] { other };
            m.packs.Set("packs", new[] { m.pack, pack });
            // After a reset to -1, the next song must be the playlist's default first song, even
            // with the extra pack added.
            m.playlist.ResetQueue(-1);
            m.playlist.PlayNext();
            Assert.Same(m.playlist.defaultFirstSong, m.playlist.currentSong);
        }

        [Fact]
        public void MenuMusicGoesOnToTheNextSongWhenOneEnds()
        {
            Scenes.MenuScene m = LoadMenu();
            AudioClip first = m.musicSource.clip;
            // Runs one second past the first clip's length so it has ended.
            EngineLoop.Run(first.length + 1);
            Assert.NotSame(first, m.musicSource.clip);
            Assert.Same(m.playlist.currentSong.clip, m.musicSource.clip);
            Assert.True(m.musicSource.isPlaying);
        }

        [Fact]
        public void NextPackShowsTheSecondPackAndItsSongsAndPreviousGoesBack()
        {
            Scenes.MenuScene m = LoadMenu();
            Click(m.title, "TitleButton");
            Click(m.title, "Buttons/Play");
            Click(m.packSelection, "Packs/NextPack");
            Assert.Equal("Second Pack", Text(m.packSelection, "Packs/PackName"));
            Click(m.packSelection, "Packs/PreviousPack");
            Assert.Equal("Main Pack", Text(m.packSelection, "Packs/PackName"));
            Click(m.packSelection, "Packs/NextPack");
            Click(m.packSelection, "Packs/CurrentPack");
            Assert.Equal("Reprise", Text(m.songSelection, "Song/Info/Title"));
        }

        [Fact]
        public void SwipingAcrossTheSongsShowsTheNextAndThePreviousSong()
        {
            Scenes.MenuScene m = ToSongSelection();
            // Finger 0 goes down at fromX, is held 0.2 s and is lifted at toX, all at height 540.
            // Right to left shows another song, and left to right returns to Sample.
            void Swipe(float fromX, float toX)
            {
                UnityEngine.InputSystem.EnhancedTouch.Touch.FingerDown(0, new Vector2(fromX, 540));
                EngineLoop.Run(0.2f);
                UnityEngine.InputSystem.EnhancedTouch.Touch.FingerUp(0, new Vector2(toX, 540));
                EngineLoop.Run(1);
            }
            Swipe(1500, 300);
            Assert.NotEqual("Sample", Text(m.songSelection, "Song/Info/Title"));
            Swipe(300, 1500);
            Assert.Equal("Sample", Text(m.songSelection, "Song/Info/Title"));
        }

        [Fact]
        public void FeedbackIsPostedAsAForm()
        {
            // Port 0 lets the system pick a free port, which is released again so HttpListener can
            // bind it on 127.0.0.1.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            int number = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{number}/");
            listener.Start();
            // The previous redirect is kept and restored in finally. While it is set, requests go
            // to the local listener.
            string redirect = UnityWebRequest.RedirectBase;
            UnityWebRequest.RedirectBase = $"http://127.0.0.1:{number}";
            try
            {
                Scenes.MenuScene m = LoadMenu();
                Click(m.title, "TitleButton");
                Click(m.title, "Buttons/Feedback");
                m.feedbackPanel.transform.Find("Text").GetComponent<TMP_InputField>().Type("too fast");
                m.feedbackPanel.transform.Find("BugReport").GetComponent<Toggle>().Press();
                m.feedbackPanel.transform.Find("Send").GetComponent<Button>().Press();
                Task<HttpListenerContext> request = listener.GetContextAsync();
                // Up to 300 frames, each followed by a 10 ms wait, give the game's request time to
                // arrive.
                for (int i = 0; i < 300 && !request.IsCompleted; i++) { EngineLoop.Step(EngineLoop.FrameTime); request.Wait(10); }
                Assert.True(request.IsCompleted);
                HttpListenerContext context = request.Result;
                string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                // Closing the response completes the game's request.
                context.Response.Close();
                Assert.Equal("/forms/u/0/d/e/FORM_ID/formResponse", context.Request.Url.AbsolutePath);
                // The form is URL-encoded, with the space as %20, the default nickname Player, and
                // the bug-report toggle sent as Yes.
                Assert.Equal("entry.339748137=Player&entry.1786415847=too%20fast&entry.66584217=Yes", body);
                // The feedback panel closes once the form is sent.
                Assert.False(m.feedbackPanel.activeSelf);
            }
            finally { UnityWebRequest.RedirectBase = redirect; }
        }
    }
}
