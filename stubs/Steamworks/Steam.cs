// Stand-in for Steamworks.NET's client API (SteamAPI, SteamFriends, SteamUser, SteamUtils, SteamUserStats) and its SteamManager sample script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>The Steamworks.NET sample component; Initialized says whether the Steam client is up.</summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    public static bool Initialized => Steamworks.SteamAPI.ClientRunning;
}

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>Host setting: false stands for a machine without the Steam client (--no-steam).</summary>
        public static bool ClientRunning { get; set; } = true;

        /// <summary>As Steamworks.NET does, a call while the client is not initialised throws.</summary>
        internal static void Check()
        {
            if (!ClientRunning) throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamUtils
    {
        /// <summary>Host setting: the app ID this build runs as.</summary>
        public static uint AppId { get; set; } = 480;
        public static AppId_t GetAppID() { SteamAPI.Check(); return new AppId_t(AppId); }
    }

    public static class SteamUser
    {
        /// <summary>The local account's ID; the Workshop store marks this user's items with it.</summary>
        public const ulong LocalSteamID = 76561198000000001;
        public static CSteamID GetSteamID() { SteamAPI.Check(); return new CSteamID(LocalSteamID); }
    }

    public static class SteamFriends
    {
        /// <summary>Host settings: the local persona name and the friends' names (immediate friends, in order).</summary>
        public static string PersonaName { get; set; } = "Player";
        public static readonly List<string> FriendNames = new List<string>();
        /// <summary>Pages the game asked the overlay to open.</summary>
        public static readonly List<string> OverlayPages = new List<string>();
        const ulong FirstFriendID = 76561198000000100;

        public static string GetPersonaName() { SteamAPI.Check(); return PersonaName; }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            SteamAPI.Check();
            return (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0 ? FriendNames.Count : 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            SteamAPI.Check();
            return iFriend >= 0 && iFriend < GetFriendCount(iFriendFlags) ? new CSteamID(FirstFriendID + (ulong)iFriend) : CSteamID.Nil;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamAPI.Check();
            if (steamIDFriend.m_SteamID == SteamUser.LocalSteamID) return PersonaName;
            ulong i = steamIDFriend.m_SteamID - FirstFriendID;
            return steamIDFriend.m_SteamID >= FirstFriendID && i < (ulong)FriendNames.Count ? FriendNames[(int)i] : "";
        }

        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
        {
            SteamAPI.Check();
            OverlayPages.Add(pchURL);
            Debug.Log("Steam overlay: " + pchURL);
        }
    }

    public static class SteamUserStats
    {
        sealed class Store
        {
            public Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        }

        static Store store;
        static string storePath;
        static string FilePath => Path.Combine(Application.persistentDataPath, "Steam", "userstats.json");

        /// <summary>Host setting: when not null, only these achievement names exist (GetAchievement is false for others); null accepts any name.</summary>
        public static HashSet<string> KnownAchievements { get; set; }

        static Store Current
        {
            get
            {
                if (store != null && storePath == FilePath) return store;
                storePath = FilePath;
                store = File.Exists(storePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(storePath)) ?? new Store() : new Store();
                return store;
            }
        }

        static bool Known(string name) => !string.IsNullOrEmpty(name) && (KnownAchievements == null || KnownAchievements.Contains(name));

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamAPI.Check();
            pbAchieved = false;
            if (!Known(pchName)) return false;
            Current.achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            SteamAPI.Check();
            if (!Known(pchName)) return false;
            Current.achievements[pchName] = true;
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            SteamAPI.Check();
            if (!Known(pchName)) return false;
            Current.achievements[pchName] = false;
            return true;
        }

        /// <summary>Keeps the achievements and stats for the account (a file in the data folder).</summary>
        public static bool StoreStats()
        {
            SteamAPI.Check();
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Current));
            return true;
        }

        /// <summary>For the host and tests: the achievement names currently unlocked.</summary>
        public static string[] UnlockedAchievements => Current.achievements.Where(a => a.Value).Select(a => a.Key).ToArray();
    }
}
