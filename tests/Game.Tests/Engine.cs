using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Starts the engine stand-in once per test run, with the host's assets and a fresh data folder.</summary>
    public static class Engine
    {
        static readonly object gate = new object();
        static bool started;

        public static string Start()
        {
            lock (gate)
            {
                string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
                if (!started)
                {
                    Example.Scenes.RegisterAll();
                    Example.Scenes.RegisterAssets(); // before Init: [RuntimeInitializeOnLoadMethod] loaders (particles) read them
                    EngineLoop.Init(data, typeof(Song).Assembly);
                    started = true;
                }
                EngineLoop.Reset();
                LeanTween.reset();
                GameModifiers.SetAll(false);
                UnityEngine.SceneManagement.SceneManager.LoadNow(0);
                Application.persistentDataPath = data;
                return data;
            }
        }
    }
}
