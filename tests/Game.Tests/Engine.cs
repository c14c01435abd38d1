using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Starts the engine stand-in once per test run, with the host's assets and a fresh data folder.</summary>
    public static class Engine
    {
        /// <summary>The game keeps what it loaded from its save files for the process: a new data folder starts over.</summary>
        public static void ForgetSaves()
        {
            foreach (var (type, field) in new[] { (typeof(StarSystem), "_availableStars"), (typeof(StarSystem), "_totalStars"), (typeof(StarSystem), "_mapStarsDict"),
                         (typeof(LocalLeaderboard), "_scoresDict"), (typeof(AchievementSaveSystem), "loaded"), (typeof(CosmeticsManager), "loaded"), (typeof(CustomSong), "lastSavePath") })
                type.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        static readonly object gate = new object();
        static bool started;

        public static string Start()
        {
            lock (gate)
            {
                string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
                if (!started)
                {
                    Example.Program.ShellFirstOnPath();
                    Example.Scenes.RegisterAll();
                    Example.Scenes.RegisterAssets(); // before Init: [RuntimeInitializeOnLoadMethod] loaders (particles) read them
                    EngineLoop.Init(data, typeof(Song).Assembly);
                    started = true;
                }
                EngineLoop.Reset();
                LeanTween.reset();
                GameModifiers.SetAll(false);
                Application.persistentDataPath = data;
                ForgetSaves();
                MainMenu.playedState = MainMenu.PlayState.Normal;
                SongLoader.songToLoad = null;
                UnityEngine.SceneManagement.SceneManager.LoadNow(0);
                return data;
            }
        }

        /// <summary>Scene 1, pack selection, custom maps mode: the panel once its maps are loaded.</summary>
        public static MenuCustomSongsPanel OpenCustomMaps()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            EngineLoop.Run(1);
            Example.Scenes.Menu.mainMenu.GoToPackSelection();
            EngineLoop.Run(1);
            Example.Scenes.Menu.packModeSwitcher.GoToCustomSongs();
            EngineLoop.Run(2);
            return Example.Scenes.Menu.customMaps;
        }
    }
}
