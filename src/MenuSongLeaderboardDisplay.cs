/*
 * Fills the song menu's leaderboard panels for the carousel's selected song. It shows the player's
 * best score, a global list from GameJolt that can be filtered to Steam friends, and a local list.
 * Each song change or friends-only change refetches both online lists through callbacks and
 * redraws the local list at once. Online score rows are instantiated from a template on demand and
 * reused afterwards. The choice between the global and local panels is stored in PlayerPrefs.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GameJolt.API;
using GameJolt.API.Objects;
using Steamworks;
using UnityEngine.UI;
using System;
using UnityEngine.Serialization;

public class MenuSongLeaderboardDisplay : MonoBehaviour
{
    /// <summary>
    /// Pool of instantiated global score rows. CreateScoreDisplays only adds rows to it, and unused
    /// rows are hidden.
    /// </summary>
    private List<MenuScoreDisplay> globalScoreDisplays = new();
    
    //leaderboard
    [SerializeField] private SongSelectionCarousel songSelection;
    [SerializeField] private GameObject globalScores;
    [SerializeField] private GameObject localScores;
    [SerializeField] private GameObject showGlobalButton;
    [SerializeField] private GameObject showLocalButton;
    [Space]
    [SerializeField] private MenuScoreDisplay pbDisplay;
    [SerializeField] private GameObject setScoreGameobject;
    [SerializeField] private GameObject unsetScoreGameObject;
    
    [Space]
    [SerializeField, FormerlySerializedAs("scoreDisplays")]
    private MenuScoreDisplay[] localScoreDisplays;
    [SerializeField] private MenuScoreDisplay globalScoreTemplate;
    [SerializeField] private Transform globalScoresParent;
    [SerializeField] private ScrollRect globalScoresScrollView;
    
    [Space]
    [SerializeField] private Toggle friendsOnlyToggle;

    private Song currentSong;

    /// <summary>
    /// PlayerPrefs key that holds 1 when the global panel was last shown and 0 for the local panel.
    /// </summary>
    private const string prefsStr = "lastLeaderboard";

    private void Awake()
    {
        currentSong = songSelection.selectedSong;
        songSelection.OnSelectedSongChanged += SongChanged;
        
        // The default of 0 means that on first run the local panel is shown.
        ShowScores(PlayerPrefs.GetInt(prefsStr, 0) == 1);
    }

    private void OnEnable()
    {
        SetFriendsOnly(PlayerPreferences.FriendOnlyLeaderboards);
        // The toggle's new value is ignored. TryFetch simply refetches using the stored
        // preference.
        PlayerPreferences.OnFriendOnlyLeaderboardsChanged += TryFetch;
    }

    private void OnDisable()
    {
        PlayerPreferences.OnFriendOnlyLeaderboardsChanged -= TryFetch;
    }

    private void TryFetch(bool friendsOnly)
    {
        if (gameObject.activeSelf)
        {
            UpdateLeaderboard();
        }
    }

    public void SetFriendsOnly(bool newState)
    {
        PlayerPreferences.FriendOnlyLeaderboards = newState;
        friendsOnlyToggle.isOn = newState;
    }

    private void OnDestroy()
    {
        songSelection.OnSelectedSongChanged -= SongChanged;
    }

    private void SongChanged(Song song)
    {
        currentSong = song;
        UpdateLeaderboard();
    }

    private void UpdateLeaderboard()
    {
        // Both fetches are asynchronous and may finish in either order, each calling back into its
        // own UI method.
        Leaderboards.FetchPlayerHighscore(UpdateHighscoreUI, currentSong.leaderboardID);
        // In friends-only mode 1000 entries are requested, because the filtering happens
        // client-side in UpdateLeaderboardUI.
        Leaderboards.FetchScores(UpdateLeaderboardUI, currentSong.leaderboardID, PlayerPreferences.FriendOnlyLeaderboards ? 1000 : 50);
        UpdateLocalUI();
    }

    private void UpdateHighscoreUI(Score[] scores)
    {
        // With no personal score, the set view is swapped for the unset view.
        if (scores.Length == 0)
        {
            setScoreGameobject.SetActive(false);
            unsetScoreGameObject.SetActive(true);
            pbDisplay.set = false;
            return;
        }
        var (combo, acc, grade) = ParseExtraData(scores[0].Extra, out var menuScoreMetadata);
        // The rank lookup is a further asynchronous call, so the best-score text appears only
        // after it returns, although the set/unset objects switch immediately.
        Scores.GetRank(scores[0].Value, currentSong.leaderboardID, placing =>
        {
            pbDisplay.UpdateUI($"{placing}.{PlayerPreferences.Nickname}", scores[0].Value, combo, acc, grade, "\n", menuScoreMetadata);
        });
        setScoreGameobject.SetActive(true);
        unsetScoreGameObject.SetActive(false);
    }
    
    private void UpdateLeaderboardUI(Score[] scores)
    {
        // Every pooled row is hidden before the list is rebuilt.
        foreach (var scoreDisplay in globalScoreDisplays)
            scoreDisplay.gameObject.SetActive(false);

        if (PlayerPreferences.FriendOnlyLeaderboards)
        {
            // The player's own nickname is included so their score survives the filter. Names are
            // compared in lower case, so entries match by persona name, not by account.
            HashSet<string> friendsFilter = new() { PlayerPreferences.Nickname.ToLowerInvariant() };
            for (int i = 0, count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate); i < count; i++)
            {
                var friendSteamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                friendsFilter.Add(SteamFriends.GetFriendPersonaName(friendSteamId).ToLowerInvariant());
            }
            
            scores = scores
                .Where(score => friendsFilter.Contains(score.PlayerName.ToLowerInvariant()))
                .ToArray();
        }

        // At least five rows are always shown. For example, 2 scores give 5 rows, 3 of them blank;
        // 12 scores give 12 rows.
        int displayCount = Mathf.Max(5, scores.Length);
        
        CreateScoreDisplays(displayCount);
        EnableScoreDisplays(displayCount);
        
        for (var j = 0; j < globalScoreDisplays.Count; j++)
        {
            // Rows past the end of the scores are cleared and marked unset.
            if (j > scores.Length - 1)
            {
                globalScoreDisplays[j].UpdateUI("", 0, "","","", "\n", null);
                globalScoreDisplays[j].set = false;
                continue;
            }

            var (combo, acc, grade) = ParseExtraData(scores[j].Extra, out var scoreMetaData);
                
            globalScoreDisplays[j].UpdateUI($"{j + 1}.{scores[j].PlayerName}",
                scores[j].Value, combo, acc, grade, "\n", scoreMetaData);
        }

        // Scrolls the list back to the top.
        globalScoresScrollView.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Instantiates only the rows missing from the pool, naming them GlobalScore1, GlobalScore2 and
    /// so on in order.
    /// </summary>
    private void CreateScoreDisplays(int count)
    {
        if (count > globalScoreDisplays.Count)
        {
            for (var i = globalScoreDisplays.Count; i < count; i++)
            {
                var scoreDisplay = Instantiate(globalScoreTemplate, globalScoresParent);
                scoreDisplay.name = $"GlobalScore{i + 1}";
                globalScoreDisplays.Add(scoreDisplay);
            }
        }
    }

    private void EnableScoreDisplays(int count)
    {
        // Rows at index count and above stay inactive.
        for (var i = 0; i < globalScoreDisplays.Count; i++)
        {
            var enable = i < count;
            globalScoreDisplays[i].gameObject.SetActive(enable);
        }
    }
    
    private void UpdateLocalUI()
    {
        // When the song has no local scores, every local row is blanked.
        if (!LocalLeaderboard.TryGetScores(currentSong, out var scores))
        {
            foreach (var scoreDisplay in localScoreDisplays)
            {
                scoreDisplay.UpdateUI("", 0, "", "", "", "\n", null);
                scoreDisplay.set = false;
            }

            return;
        }

        for (var j = 0; j < localScoreDisplays.Length; j++)
        {
            if (j > scores.Length - 1)
            {                
                localScoreDisplays[j].UpdateUI("", 0, "", "", "", "\n", null);
                localScoreDisplays[j].set = false;
                continue;
            }
            
            // The first local row gets no rank prefix and a space instead of a line break as
            // separator. Later rows get "2.", "3." and so on.
            localScoreDisplays[j].UpdateUI(
            /* 1 */ j == 0 ? "" : $"{j + 1}.",
            /* 2 */ scores[j].scoreValue,
            /* 3 */ scores[j].ComboString,
            /* 4 */ scores[j].AccuracyString,
            /* 5 */ scores[j].grade,
            /* 6 */ j == 0 ? " " : "\n",
            /* 7 */ scores[j].scoreMetadata);
        }
    }

    /// <summary>
    /// Splits the score's extra string on '|' as grade|accuracy|combo, optionally followed by date
    /// and mods. For example, "S|98%|120" yields combo "120", accuracy "98%", grade "S" and null
    /// metadata. Note that the tuple's order differs from the string's order.
    /// </summary>
    private static (string combo, string acc, string grade) ParseExtraData(string data, out MenuScoreDisplay.ScoreMetadata menuScoreMetadata)
    {
        var split = data.Split('|');
        var grade = split[0];
        var acc = split[1];
        var combo = split[2];
        
        if (split.Length > 3)
        {
            var date = split[3];
            var mods = split[4];

            menuScoreMetadata = new MenuScoreDisplay.ScoreMetadata(date, mods);
        }
        else
            menuScoreMetadata = null;
        
        return (combo, acc, grade);
    }

    /// <summary>
    /// The button for the panel already on screen is hidden, leaving only the button that switches
    /// to the other panel.
    /// </summary>
    public void ShowScores(bool global = true)
    {
        globalScores.SetActive(global);
        localScores.SetActive(!global);
        
        showGlobalButton.SetActive(!global);
        showLocalButton.SetActive(global);
        
        PlayerPrefs.SetInt(prefsStr, global ? 1 : 0);
    }
}
