/*
 * Drives the play scene end to end through the Player helper, checking judgements, score and
 * grade, failing and continuing, the results panel and the game modifiers. Each test calls
 * Engine.Start, which returns the data folder that save files are checked in. Any GameModifiers
 * flags are set before the Player is made, because its constructor loads the play scene. PlayMap
 * presses notes by the song clock, Frames then advances the engine so the map ends, and the
 * Player's subscription to NoteClicker.OnNoteClick collects every judgement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, so these tests never share the
    /// engine's static state at the same time as the settings and shop tests.
    /// </summary>
    [Collection("engine")]
    public class PlayTests
    {
        [Fact]
        public void PlayedMapGivesJudgementsScoreGradeAndSavedScore()
        {
            string data = Engine.Start();
            using var player = new Player();
            player.PlayMap();
            // Eight more seconds after the last press let the map finish, so the end panel opens
            // and the saves are written.
            player.Frames(8);

            // 26 judgements include the hold ends. NoHoldDropsHoldEnds gets 23 without them, which
            // means the map has three hold ends.
            Assert.Equal(26, player.Judgements.Count);
            Assert.All(player.Judgements, j => Assert.Equal(Judgement.Perfect, j.judgement));
            Assert.Equal(26, player.Scene.score.maxCombo);
            Assert.Equal("SS", player.Scene.score.GetGradeCharacter());
            Assert.True(player.Scene.endPanel.gameObject.activeInHierarchy);
            // The leaderboard save names the song; the share message in another test shows
            // "Metronome - Sample".
            Assert.Contains("Sample", File.ReadAllText(Path.Combine(data, "LocalLeaderboard.savedata")));
            Assert.True(StarSystem.TotalStars > 0);
            Assert.True(File.Exists(Path.Combine(data, "Stars.savedata")));
        }

        [Fact]
        public void TouchesOnEachHalfOfTheScreenAreJudgedAsKeyPresses()
        {
            Engine.Start();
            using var player = new Player();
            // With touch, PlayMap puts finger 1 at three quarters of the screen width for right
            // notes and finger 0 at one quarter for left notes.
            player.PlayMap(touch: true);
            player.Frames(8);

            Assert.All(player.Judgements, j => Assert.Equal(Judgement.Perfect, j.judgement));
            // The 26 notes split evenly: 13 are credited to the right clicker and 13 to the left.
            Assert.Equal((13, 13), (player.Judgements.Count(j => j.clicker == player.Scene.rightClicker), player.Judgements.Count(j => j.clicker == player.Scene.leftClicker)));
        }

        [Fact]
        public void LateAndSkippedNotesGiveOkAndMissResetComboAndLowerHealth()
        {
            Engine.Start();
            using var player = new Player();
            int skipped = 0;
            // Thanks to short-circuiting, only Normal notes advance the counter, so every fourth
            // Normal note is skipped and hold starts and ends stay paired. Every other press lands
            // 100 ms late, which is expected to give Ok.
            player.PlayMap(lateMs: 100, skip: n => n.type == NoteType.Normal && ++skipped % 4 == 0);
            player.Frames(8);

            Assert.Contains(player.Judgements, j => j.judgement == Judgement.Ok);
            Assert.Contains(player.Judgements, j => j.judgement == Judgement.Miss);
            Assert.True(player.Scene.score.maxCombo < 26);
            Assert.True(player.Scene.health.health < player.Scene.health.maxHealth);
            Assert.NotEqual("SS", player.Scene.score.GetGradeCharacter());
        }

        [Fact]
        public void NoInputFailsAndPausesTheMapAndContinueGoesOnToTheResults()
        {
            string data = Engine.Start();
            using var player = new Player();
            // Nothing is pressed, so notes go unhit until health reaches zero; twelve seconds is
            // enough for the fail, which is asserted to come before 8 s of song time.
            player.Frames(12);
            // The song clock stops at the fail, so this is the moment of the fail.
            double failedAt = player.SongTime;
            Assert.True(player.Scene.time.IsPaused && failedAt < 8);
            Assert.Equal(0, player.Scene.health.health);
            Assert.True(player.Scene.canvas.Find("PausePanel/Failed").gameObject.activeInHierarchy);
            Assert.False(player.Scene.endPanel.gameObject.activeInHierarchy);
            Assert.False(File.Exists(Path.Combine(data, "LocalLeaderboard.savedata")));

            player.Scene.canvas.Find("PausePanel/Continue").GetComponent<UnityEngine.UI.Button>().Press();
            Assert.Equal(player.Scene.health.maxHealth, player.Scene.health.health);
            // Remembers how many judgements came before continuing, so Skip(judged) looks only at
            // the ones after it.
            int judged = player.Judgements.Count;
            // Skips notes that had gone by at the fail and those in the following second, then
            // plays the rest on time.
            player.PlayMap(skip: n => n.timeInSec < failedAt + 1);
            player.Frames(8);
            Assert.Contains(player.Judgements.Skip(judged), j => j.judgement == Judgement.Perfect);
            Assert.True(player.Scene.endPanel.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Builds a fresh enabled action with the handler on both started and canceled, so a press
        /// and a release each reach it with a real callback context.
        /// </summary>
        static void Fire(Action<UnityEngine.InputSystem.InputAction.CallbackContext> handler, bool press)
        {
            var action = new UnityEngine.InputSystem.InputAction("test");
            action.Enable();
            action.started += handler;
            action.canceled += handler;
            if (press) action.Press(); else action.Release();
        }

        [Fact]
        public void EveryInputHandlerJudgesLikeTheKeys()
        {
            // Uses a fresh engine and player for each input route. Notes at or before 2500 ms are
            // pressed 140 ms early, then the later notes 60 ms late, and the judgements come back
            // in the order they were made.
            List<Judgement> Play(Action<NoteClicker, bool, bool> input)
            {
                Engine.Start();
                using var player = new Player();
                // The skip here drops notes after 2500 ms, so this pass plays only the early
                // notes.
                player.PlayMap(-140, n => n.time > 2500, input: input); // each disc's first note early, in the miss range
                player.PlayMap(60, n => n.time <= 2500, input: input);
                player.Frames(1);
                return player.Judgements.Select(j => j.judgement).ToList();
            }
            // A null input uses the keyboard actions, which gives the reference list.
            List<Judgement> keys = Play(null);
            Assert.Equal(26, keys.Count);
            // The two 140 ms-early presses come first and are judged Miss; the other 24 notes, 60
            // ms late, are all Good.
            Assert.Equal(new[] { Judgement.Miss, Judgement.Miss }, keys.Take(2));
            Assert.All(keys.Skip(2), j => Assert.Equal(Judgement.Good, j)); // hold ends released as late too
            // PlayMap passes (true, false) for a press and (false, true) for a release. Each
            // handler route must give the same ordered list as the keys; B and D go through Fire,
            // which uses only the first flag.
            foreach (var input in new Action<NoteClicker, bool, bool>[]
                     {
                         (c, s, x) => c.OnInputA(s, x), (c, s, x) => c.OnInputC(s, x), (c, s, x) => c.OnInputJ(s, x),
                         (c, s, x) => Fire(c.OnInputB, s), (c, s, x) => Fire(c.OnInputD, s),
                     })
                Assert.Equal(keys, Play(input));
        }

        [Fact]
        public void SwapSettingAndAccuracyHandlersGoWithTheirObjects()
        {
            Engine.Start();
            using var player = new Player();
            var indicator = Object.FindObjectOfType<AccuracyIndicator>();
            // Disabling and re-enabling must not leave a second subscription; the Single asserts
            // below check this.
            indicator.enabled = false;
            indicator.enabled = true;
            // Reads the private delegate field by reflection and returns its subscribers, or an
            // empty array when the field is null.
            Delegate[] Handlers(Type type, string name, object target) =>
                ((Delegate)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(target))?.GetInvocationList() ?? new Delegate[0];
            Assert.Single(Handlers(typeof(ScoreManager), "OnBaseValueUpdate", player.Scene.score), d => d.Target == (object)indicator);
            Assert.Single(Handlers(typeof(PlayerPreferences), "OnSwapAccuracyComboChanged", null), d => d.Target == (object)indicator);
            // Loading scene 1 destroys the indicator. Unity's == treats a destroyed object as
            // null, so this checks the static event keeps no handler on it.
            player.Load(1);
            Assert.DoesNotContain(Handlers(typeof(PlayerPreferences), "OnSwapAccuracyComboChanged", null), d => d.Target is Object o && o == null);
        }

        [Fact]
        public void NoHoldChordHoldStartTakesItsChordIndicatorAlong()
        {
            Engine.Start();
            GameModifiers.NoHold = true;
            // The edit below goes on a copy of the song asset, not the shared asset.
            Song song = Object.Instantiate(Example.Scenes.PackSong());
            song.leftDiscNotes = song.leftDiscNotes.Select(n => { if (n.time == 6500) n.time = 6000; return n; }).ToArray(); // with the right hold start
            SongLoader.songToLoad = song;
            using var player = new Player();
            player.PlayMap();
            player.Frames(8);
            // The (true) argument also finds inactive objects. Names ending "(Pool)" are left out,
            // so only the indicators actually used are counted.
            var indicators = Object.FindObjectsOfType<Transform>(true).Where(t => t.name.StartsWith("ChordIndicator ") && !t.name.EndsWith("(Pool)")).ToList();
            Assert.Equal(2, indicators.Count);
            Assert.All(indicators, t => Assert.False(t.gameObject.activeSelf));
        }

        [Fact]
        public void AutoPlaysEveryNotePerfectAndSubmitsNothing()
        {
            string data = Engine.Start();
            // Auto plays the notes itself, so the test only advances the clock with RunUntil.
            GameModifiers.Auto = true;
            using var player = new Player();
            player.RunUntil(15);
            player.Frames(8);

            Assert.Equal(26, player.Judgements.Count);
            Assert.All(player.Judgements, j => Assert.Equal(Judgement.Perfect, j.judgement));
            Assert.False(File.Exists(Path.Combine(data, "LocalLeaderboard.savedata")));
        }

        [Fact]
        public void ResultsShareTheScoreSendItUnderANameAndRankTheSentScores()
        {
            Engine.Start();
            // Empties the leaderboard server, then seeds one entry for bob with a score of 5.
            CoroutineLeaderboardServerBridge.ClearServer();
            new GameObject().AddComponent<CoroutineLeaderboardServerBridge>().SendUserValue("bob", 5, null, null);
            GameModifiers.Auto = true;
            using var player = new Player();
            string Rankings(Transform results) => results.Find("Rankings/Text").GetComponent<TMP_Text>().text;
            Transform Results()
            {
                player.RunUntil(15);
                player.Frames(8);
                return player.Scene.endPanel.transform;
            }
            Transform panel = Results();
            // The score is zero-padded to seven digits here: 5 shows as 0000005.
            Assert.Equal("bob - 0000005\n", Rankings(panel));
            panel.Find("Share").GetComponent<Button>().Press();
            // Shares[^1] is the latest share; Auto's all-Perfect run scores 10 000 000.
            Assert.StartsWith("Can you beat my score of 10 000 000 on Metronome - Sample in ", Megacool.Instance.Shares[^1].Message);
            panel.Find("SendScore/Name").GetComponent<TMP_InputField>().Type("Alice");
            panel.Find("SendScore/Send").GetComponent<Button>().Press();
            player.Frames(1);
            // After sending, one frame later the active scene is build index 0.
            Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            player.Load(2);
            // The second Auto run lists the sent name lowercased, with the higher score first.
            Assert.Equal("alice - 10000000\nbob - 0000005\n", Rankings(Results()));
        }

        [Fact]
        public void NoFailKeepsTheMapGoingAtZeroHealth()
        {
            Engine.Start();
            GameModifiers.NoFail = true;
            using var player = new Player();
            bool lost = false;
            System.Action onLose = () => lost = true;
            // OnLose is static, so the handler is removed again before the asserts.
            HealthManager.OnLose += onLose;
            player.RunUntil(15);
            player.Frames(8);
            HealthManager.OnLose -= onLose;

            Assert.False(lost);
            Assert.Equal(26, player.Judgements.Count(j => j.judgement == Judgement.Miss));
            Assert.True(player.Scene.endPanel.gameObject.activeInHierarchy);
        }

        [Fact]
        public void DrowsyAndRapidChangeTheSongSpeed()
        {
            // Drowsy should give pitch 0.75 and Rapid 1.25; the two flags are set opposite to each
            // other.
            foreach (var (drowsy, speed) in new[] { (true, 0.75f), (false, 1.25f) })
            {
                Engine.Start();
                GameModifiers.Drowsy = drowsy;
                GameModifiers.Rapid = !drowsy;
                using var player = new Player();
                double before = player.SongTime;
                player.Frames(4); // the lead-in and the song's start
                Assert.Equal(speed, player.Scene.time.SongPitch);
                // Four seconds of frames should move the song 4 × speed seconds (3 for Drowsy, 5
                // for Rapid), compared to one decimal place.
                Assert.Equal(4 * speed, player.SongTime - before, 1);
            }
            // Puts Time.timeScale back to 1 for the tests that run after this one.
            Time.timeScale = 1;
        }

        [Fact]
        public void NoHoldDropsHoldEnds()
        {
            Engine.Start();
            GameModifiers.NoHold = true;
            using var player = new Player();
            player.PlayMap();
            player.Frames(8);

            Assert.Equal(23, player.Judgements.Count);
            Assert.All(player.Judgements, j => Assert.Equal(Judgement.Perfect, j.judgement));
        }

        [Fact]
        public void EasyAndRoughChangeJudgementWindowsAndAppearTime()
        {
            // Each row gives the flags, how late to press, the expected first judgement and
            // whether a note has spawned by 0.5 s. With Easy, 45 ms late becomes Perfect and notes
            // appear earlier.
            foreach (var (easy, rough, lateMs, expected, spawnedAt05) in new[]
            {
                (false, false, 45f, Judgement.Good, false), (true, false, 45f, Judgement.Perfect, true), (false, true, 30f, Judgement.Good, false),
            })
            {
                Engine.Start();
                GameModifiers.Easy = easy;
                GameModifiers.Rough = rough;
                using var player = new Player();
                int spawned = 0;
                player.Scene.rightDisc.GetComponent<NoteSpawner>().OnNoteSpawned += (go, type) => spawned++;
                player.RunUntil(0.5);
                Assert.Equal(spawnedAt05, spawned > 0);
                // Plays only notes at or before 2000 ms; the first judgement is the one the row
                // checks.
                player.PlayMap(lateMs, n => n.time > 2000);
                Assert.Equal(expected, player.Judgements.First().judgement);
            }
        }

        [Fact]
        public void ReflectionSwapsTheDiscs()
        {
            Engine.Start();
            GameModifiers.Reflection = true;
            using var player = new Player();
            // A tenth of a second lets the modifier place the discs: the left disc moves to
            // positive x and the right disc to negative x.
            player.Frames(0.1f);
            Assert.True(player.Scene.leftDisc.transform.position.x > 0);
            Assert.True(player.Scene.rightDisc.transform.position.x < 0);
        }
    }
}
