/*
 * Publishes the current scene to Discord rich presence. Awake checks for a running Discord
 * process, and only if it finds one does it create the SDK client and move on to the Singleton
 * setup. Every other method returns early when no client was created. Start sets the first
 * activity and sets it again on each scene load, Update pumps SDK callbacks every frame, and
 * OnDestroy clears the activity before disposing the client.
 */
using System;
using System.Diagnostics;
using UnityEngine.SceneManagement;

public class DiscordRichPresence : Singleton<DiscordRichPresence>
{
    private Discord.Discord discord;
    private Discord.ActivityManager activityManager;
    private bool discordRunning;
    private const long APP_ID = 0;

    public override void Awake()
    {
        // This is decided once, so if Discord starts later in the session, presence stays off
        // until the next launch.
        discordRunning = IsDiscordRunning();
        if (!discordRunning)
            return;

        discord = new Discord.Discord(APP_ID, (ulong)Discord.CreateFlags.NoRequireDiscord);
        activityManager = discord.GetActivityManager();

        // The object is moved to the scene root and keepAlive is set only on this path; without a
        // running client, base.Awake is never called.
        transform.SetParent(null);
        keepAlive = true;
        base.Awake();
    }

    private void Update()
    {
        if (!discordRunning)
            return;

        discord.RunCallbacks();
    }

    private void Start()
    {
        if (!discordRunning)
            return;

        UpdateActivity();
        SceneManager.sceneLoaded += (scene, mode) => UpdateActivity();
    }

    private void UpdateActivity()
    {
        var scene = SceneManager.GetActiveScene();
        Discord.Activity activity;
        // The Game scene reads the song from the TimeManager found in the scene. Any scene name
        // other than Game or LevelEditor shows "In Menu".
        if (scene.name == "Game")
        {
            var song = FindObjectOfType<TimeManager>().song;
            activity = new Discord.Activity
            {
                Details = $"Playing {song.Artist} - {song.DisplayName}",
                State = $"Difficulty: {song.DifficultyName}",
            };
        }
        else if (scene.name == "LevelEditor")
        {
            activity = new Discord.Activity
            {
                Details = "In Editor",
            };
        }
        else
        {
            activity = new Discord.Activity
            {
                Details = "In Menu",
            };
        }

        activity.Assets.LargeImage = "iconfull";

        // Failures are only logged; the SDK delivers the result later, through RunCallbacks in
        // Update.
        activityManager.UpdateActivity(activity, (res) =>
        {
            if (res != Discord.Result.Ok)
                UnityEngine.Debug.LogError($"Discord rich presence error! {res}");
        });
    }

    private void OnDestroy()
    {
        if (!discordRunning)
            return;

        activityManager.ClearActivity((result) =>
        {
            if (result != Discord.Result.Ok)
            {
                Console.WriteLine("Failed");
            }
        });
        discord.Dispose();
    }

    /// <summary>
    /// Checks three process names; a match on any of them counts as running.
    /// </summary>
    private static bool IsDiscordRunning() =>
        Process.GetProcessesByName("Discord").Length +
        Process.GetProcessesByName("DiscordCanary").Length +
        Process.GetProcessesByName("BetterDiscord").Length > 0;
}
