/*
 * Keeps each song's local high scores in a dictionary that is loaded lazily from a JSON file in
 * the persistent data path and written back in full after each added score. Before loading, any
 * scores still in PlayerPrefs are copied to the file and the key is deleted. Lists are kept sorted
 * from highest to lowest and capped at six entries, which IsPb relies on when it compares against
 * the first entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
public static class LocalLeaderboard
{
    /// <summary>
    /// The first read triggers Load, so callers never see a null dictionary after a load.
    /// </summary>
    private static Dictionary<string, List<LocalScore>> ScoresDict
    {
        get
        {
            if(_scoresDict == null)
            {
                Load();
            }
            return _scoresDict;
        }
        set
        {
            _scoresDict = value;
        }
    }
    private static Dictionary<string, List<LocalScore>> _scoresDict;
    private const string prefsString = "localScores";

    private static string filePath => Application.persistentDataPath + "/LocalLeaderboard.savedata";

    private static string SongKey(Song song)
    {
        // The key is the string conversion of the song, or of the CustomSong when the song is one.
        string key = song;

        if (song is CustomSong cs)
        {
            key = cs;
        }

        return key;
    }

    public static void AddScore(Song song, LocalScore score)
    {
        string key = SongKey(song);

        if (!ScoresDict.ContainsKey(key)) // Add new song
        {
            ScoresDict.Add(key, new List<LocalScore> { score });
        }

        else // Update song
        {
            var scores = ScoresDict[key];

            scores.Add(score);

            // Sorted from highest to lowest, e.g. 900 and 700 plus a new 800 give 900, 800, 700.
            scores = scores.OrderByDescending(s => s.scoreValue).ToList();

            if (scores.Count > 6)
            {
                // Only the six highest are kept; a seventh, lower score is dropped.
                scores = scores.Take(6).ToList();
            }

            ScoresDict[key] = scores;
        }

        Save();
    }

    public static bool TryGetScores(Song song, out LocalScore[] scores)
    {
        return TryGetScores(SongKey(song), out scores);
    }

    public static bool TryGetScores(string songKey, out LocalScore[] scores)
    {
        if (!ScoresDict.ContainsKey(songKey))
        {
            // A song with no entry gets an empty array and false.
            scores = new LocalScore[0];
            return false;
        }

        scores = ScoresDict[songKey].ToArray();
        return true;
    }

    public static bool IsPb(Song song, int scoreValue)
    {
        var key = SongKey(song);

        if (!ScoresDict.ContainsKey(key))
        { 
            // With no scores for the song, any score counts as a personal best.
            return true; 
        }

        var topScore = ScoresDict[key][0];

        // Strictly greater, so tying the top score is not a personal best.
        return scoreValue > topScore.scoreValue;
    }

    /// <summary>
    /// Loads local scores from App.persistentDataPath + "/LocalLeaderboard.savedata"<br/>
    /// Assumes json.
    /// </summary>
    private static void Load()
    {
        // The legacy data is moved first, so the file check below then reads the migrated scores.
        if (PlayerPrefs.HasKey(prefsString))
        {
            Debug.Log("Removing legacy player prefs");
            ConvertToFile();
            PlayerPrefs.DeleteKey(prefsString);
            PlayerPrefs.Save();
        }


        if (!File.Exists(filePath))
        {
            // With no file, scores start as an empty dictionary.
            ScoresDict = new();
            return;
        }

        string json = File.ReadAllText(filePath);

    

        ScoresDict = JsonConvert.DeserializeObject<Dictionary<string, List<LocalScore>>>(json);
    }

    /// <summary>
    /// Saves local scores at App.persistentDataPath + "/LocalLeaderboard.savedata".
    /// </summary>
    private static void Save()
    {
        string json = JsonConvert.SerializeObject(ScoresDict, Formatting.Indented);

        File.WriteAllText(filePath, json);
    }

    /// <summary>
    /// Converts scores from PlayerPrefs to file.
    /// </summary>
    public static void ConvertToFile()
    {
        string json = PlayerPrefs.GetString(prefsString);

        // Overwrites any existing file with the PlayerPrefs string.
        File.WriteAllText(filePath, json);
    }
}

[System.Serializable]
public struct LocalScore
{
    public int scoreValue;
    public int combo;
    public int maxCombo;
    public float accPercent;
    public string grade;
    public MenuScoreDisplay.ScoreMetadata scoreMetadata;

    /// <summary>
    /// For example, "45/120".
    /// </summary>
    public string ComboString => string.Format("{0}/{1}", combo, maxCombo);
    /// <summary>
    /// The "#00.00" format gives at least two integer digits with a dot separator, e.g. 5.5 shows
    /// as "05.50%".
    /// </summary>
    public string AccuracyString => string.Format(CultureInfo.InvariantCulture, "{0:#00.00}%", accPercent);
}
