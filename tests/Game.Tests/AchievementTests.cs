/*
 * Plays whole maps and clicks through the menu, then checks which achievements are completed. It
 * reads both the names unlocked through SteamUserStats and the achieved flag the save system
 * keeps. Each test starts a fresh engine in the constructor. Map tests play or fail a song in
 * scene 2 through a Player, and FailWithoutInput waits for HealthManager.OnLose as proof of a
 * fail. The menu test loads scene 1, shows the credits and buys a shop item, then reloads the menu
 * to claim a reward from the achievements list. Expected lists are cumulative within a test, since
 * Completed returns every unlocked achievement, not only new ones.
 */
using System;
using System.Linq;
using System.Reflection;
using Example;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityTemplateProjects;
using Xunit;

namespace Game.Tests
{
    [Collection("engine")]
    public class AchievementTests
    {
        /// <summary>
        /// Runs before each test, so every test begins with a fresh Engine.Start and with the Steam
        /// client flagged as running.
        /// </summary>
        public AchievementTests()
        {
            Engine.Start();
            SteamAPI.ClientRunning = true;
        }

        /// <summary>The achievements completed so far (pushed to Steam by the game), by asset name.</summary>
        static string[] Completed() => Scenes.Achievements().Where(a => SteamUserStats.UnlockedAchievements.Contains(a.displayName)).Select(a => a.name).ToArray();

        /// <summary>
        /// Looks the achievement up by asset name, then asks the save system by its displayName;
        /// First throws if no asset has that name.
        /// </summary>
        static bool Saved(string name) => AchievementSaveSystem.GetAchievementProgress(Scenes.Achievements().First(a => a.name == name).displayName).achieved;

        /// <summary>
        /// The text of the popup's Name label under the play scene's canvas; if the popup is
        /// missing, Find returns null and the GetComponent call then throws.
        /// </summary>
        static string Popup(Player player) => player.Scene.canvas.Find("AchievementPopup/Name").GetComponent<TMP_Text>().text;

        /// <summary>
        /// Plays the song in scene 2 with no input, stepping one frame at a time for at most 20 *
        /// 60 = 1200 frames, until HealthManager.OnLose fires.
        /// </summary>
        static void FailWithoutInput(Player player, Song song)
        {
            SongLoader.songToLoad = song;
            player.Load(2);
            bool lost = false;
            Action onLose = () => lost = true;
            HealthManager.OnLose += onLose;
            for (int i = 0; !lost && i < 20 * 60; i++) EngineLoop.Step(EngineLoop.FrameTime);
            // The handler is removed before the assert, so a failing assert leaves no stale
            // subscriber to set a later test's flag.
            HealthManager.OnLose -= onLose;
            Assert.True(lost);
        }

        [Fact]
        public void MapEndCompletesTheAchievementsWhoseRuleHolds()
        {
            using var player = new Player();
            player.PlayMap();
            player.Frames(8);
            // Completed keeps the order of Scenes.Achievements(), not the order of completion, so
            // expected arrays follow the asset order.
            Assert.Equal(new[] { "FullCombo", "AllStars" }, Completed());
            Assert.True(Saved("FullCombo") && Saved("AllStars") && !Saved("ModMadness") && !Saved("AllRight"));
            Assert.Equal("All Stars", Popup(player));

            // four mods, every effect off, only the right disc pressed: no full combo, No-Fail not allowed for it
            GameModifiers.NoFail = GameModifiers.Easy = GameModifiers.NoHold = GameModifiers.Drowsy = true;
            PlayerPreferences.Blur = PlayerPreferences.NoteParticles = PlayerPreferences.SongParticles = false;
            PlayerPreferences.AmbientParticles = PlayerPreferences.SpecialSectionEffects = false;
            PlayerPreferences.BloomAmount = 0.3f;
            player.Load(2);
            player.PlayMap(skip: n => player.Scene.time.song.leftDiscNotes.Contains(n));
            player.Frames(10);
            // FullCombo and AllStars remain from the first run; this run adds ModMadness, Potato
            // and AllRight.
            Assert.Equal(new[] { "FullCombo", "AllStars", "ModMadness", "Potato", "AllRight" }, Completed());
            Assert.Equal("All Right", Popup(player));
        }

        [Fact]
        public void FailCompletesTheFailAchievementOnlyAtAHighPercentage()
        {
            using var player = new Player(loadScene: false);
            FailWithoutInput(player, Scenes.PackSong());
            // With no input the fail comes before 90% of the map, so nothing completes.
            Assert.True(UnityEngine.Object.FindObjectOfType<PauseAndRestart>().Percentage < 90);
            Assert.Empty(Completed());

            player.Load(2);
            // Notes after 9000 ms are skipped, so health runs out only late in the map.
            player.PlayMap(skip: n => n.time > 9000);
            player.Frames(8); // the fail, past 90%, pauses the map
            Assert.Equal(new[] { "SoClose" }, Completed());
            Assert.True(Saved("SoClose"));
        }

        [Fact]
        public void MapStartKeepsTheFailCountOfTheSameMapOnly()
        {
            // other is a separate clone of sample, so it counts as another map even though its
            // content is the same.
            Song sample = Scenes.PackSong(), other = UnityEngine.Object.Instantiate(sample);
            using var player = new Player(loadScene: false);
            for (int i = 0; i < 3; i++) FailWithoutInput(player, sample);
            FailWithoutInput(player, other);

            // the start of another map reset the count: one fail of it is not enough
            player.Load(2);
            player.PlayMap();
            player.Frames(8);
            // Three fails of sample were followed by one of other, and that single fail of other
            // is not enough.
            Assert.DoesNotContain("Persistence", Completed());

            for (int i = 0; i < 2; i++) FailWithoutInput(player, other);
            player.Load(2);
            player.PlayMap();
            player.Frames(8);
            // Three fails of other in a row now complete Persistence.
            Assert.Contains("Persistence", Completed());
        }

        [Fact]
        public void MenuEventsCompleteTheirAchievementsAndTheRewardIsClaimedOnceAcrossReloads()
        {
            SceneManager.LoadScene(1);
            EngineLoop.Step(EngineLoop.FrameTime);
            Transform canvas = Scenes.Menu.canvas;
            canvas.Find("Credits").gameObject.SetActive(true);
            // Five stars are given, and the purchase below spends them all, as the zero balance
            // shows.
            StarSystem.AddStars(5);
            Scenes.Menu.mainMenu.GoToShop();
            EngineLoop.Run(0.5f);
            // Buys the second item of the main-disc tab and confirms it through the menu popup.
            Scenes.Shop.tabs[PlayerSkin.SkinSlot.MainDisc].GetComponentsInChildren<ShopItem>()[1].transform.Find("Use").GetComponent<Button>().Press();
            Scenes.Menu.popup.transform.Find("Confirm").GetComponent<Button>().Press();
            Assert.Equal(new[] { "Credits", "NewLook" }, Completed());
            Assert.Equal(0, StarSystem.AvailableStars);

            // These local functions read canvas when called, and OpenList reassigns it after each
            // reload of scene 1, so they always search the live menu rather than a destroyed one.
            AchievementMenuPanel Row(string name) => canvas.Find("AchievementsPanel/List").GetComponentsInChildren<AchievementMenuPanel>().First(r => r.achievement.name == name);
            Button Claim() => Row("Credits").transform.Find("Claim").GetComponent<Button>();
            string Label(string name) => Row(name).transform.Find("Claim/Label").GetComponent<TMP_Text>().text;
            AchievementMenuPanel OpenList()
            {
                Engine.ForgetSaves();
                SceneManager.LoadScene(1);
                EngineLoop.Step(EngineLoop.FrameTime);
                canvas = Scenes.Menu.canvas;
                Scenes.Menu.mainMenu.ClickTitleButton();
                // Waits a second for the title screen to open before its Achievements button is
                // pressed.
                EngineLoop.Run(1);
                canvas.Find("Title/Buttons/Achievements").GetComponent<Button>().Press();
                return Row("Credits");
            }

            AchievementMenuPanel row = OpenList();
            Assert.Equal("Claim (1)", Label("Credits"));
            Assert.Equal("Incomplete", Label("FullCombo"));
            Claim().Press();
            // The second press grants nothing: the balance goes from 0 to 1, not 2.
            Claim().Press();
            Assert.Equal(1, StarSystem.AvailableStars);
            Assert.Equal("Completed", Label("Credits"));

            row = OpenList();
            Assert.Equal("Completed", Label("Credits"));
            // After another reload, calling ClaimStars directly still adds nothing, so the claimed
            // state survived the reload.
            row.ClaimStars();
            Assert.Equal(1, StarSystem.AvailableStars);
        }
    }
}
