using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;

/// <summary>
/// Keeps the player's star totals and a per-song record of earned objectives, stored as indented
/// JSON in a file under persistentDataPath. Each public value is loaded lazily: the first read of
/// any of them runs Load, which fills all three, or sets zeros and an empty map when no file
/// exists. Each song's entry is an int used as a bit set, with bit 0 for the first clear and bits 1
/// to 4 for the objectives. SubmitScore, AddStars and RemoveStars change the counts, raise their
/// events and save the whole file right away.
/// </summary>
public static class StarSystem
{
    /// <summary>
    /// Null means not loaded yet; the getter runs Load on the first read.
    /// </summary>
    private static int? _availableStars = null;
    public static int AvailableStars
    {
        get
        {
            if (_availableStars == null)
                Load();

            return (int)_availableStars;
        }
        private set
        {
            _availableStars = value;
        }
    }

    private static int? _totalStars = null;
    public static int TotalStars
    {
        get
        {
            if (_totalStars == null)
                Load();

            return (int)_totalStars;
        }
        private set
        {
            _totalStars = value;
        }
    }

    private static string filePath => Application.persistentDataPath + "/Stars.savedata";

    private static Dictionary<string, int> _mapStarsDict;
    private static Dictionary<string, int> MapStarsDict
    {
        get
        {
            if (_mapStarsDict == null)
                Load();

            return _mapStarsDict;
        }
        set
        {
            _mapStarsDict = value;
        }
    }

    public static event Action<int> OnStarGet;
    public static event Action OnStarsChanged;

    #region Helper Functions

    /// <summary>
    /// The int's four bytes become a 32-bit array, with bit i holding the value 2^i. For example, 5
    /// gives bits 0 and 2 set.
    /// </summary>
    private static BitArray StarsBitArray(int value)
    {
        return new BitArray(BitConverter.GetBytes(value));
    }

    /// <summary>
    /// This rebuilds the int by summing 2^i for each set bit. For example, bits 0 and 1 give 3.
    /// </summary>
    private static int IntFromBitArray(BitArray bitArray)
    {
        int value = 0;
        for (int i = 0; i < bitArray.Count; ++i)
        {
            if (bitArray[i])
            {
                value += Convert.ToInt16(Math.Pow(2, i));
            }
        }
        return value;
    }

    #endregion

    #region Saving & Loading

    private class StarsSaveData
    {
        public int Stars;
        public int TotalStars;
        public Dictionary<string, int> MapStars;
    }
    
    private static void Load()
    {
        if (!File.Exists(filePath))
        {
            AvailableStars = 0;
            TotalStars = 0;
            MapStarsDict = new Dictionary<string, int>();
            return;
        }

        var data = JsonConvert.DeserializeObject<StarsSaveData>(File.ReadAllText(filePath));

        AvailableStars = data.Stars;
        TotalStars = data.TotalStars;
        MapStarsDict = data.MapStars;
    }

    private static void Save()
    {
        var data = new StarsSaveData()
        {
            Stars = AvailableStars,
            TotalStars = TotalStars,
            MapStars = MapStarsDict
        };

        string dataString = JsonConvert.SerializeObject(data, Formatting.Indented);
        
        File.WriteAllText(filePath, dataString);
    }

    public static void SubmitScore(Song song, float accPercent, float comboPercent, float scorePercent, int starValue)
    {
        // Every newly earned objective adds starValue to both counts and reports its bit index
        // through OnStarGet.
        void AddStar(int index)
        {
            AvailableStars += starValue;
            TotalStars += starValue;
            OnStarGet?.Invoke(index);
        }

        // If the key does not exist at all

        if (!MapStarsDict.ContainsKey((string)song))
        {
            // The first submission for a song stores 1, which is bit 0, and awards the first-clear
            // star.
            MapStarsDict.Add((string)song, 1);
            AddStar(0);
        }

        // Check the remaining objectives

        BitArray bits = StarsBitArray(MapStarsDict[(string)song]);

        // 90% accuracy

        if (!bits[1] && accPercent >= 0.90f)
        {
            // Each objective is awarded only while its bit is still clear, so replaying a song
            // never pays for the same objective twice.
            bits[1] = true;
            AddStar(1);
        }

        // 50% combo

        if (!bits[2] && comboPercent >= 0.50f)
        {
            bits[2] = true;
            AddStar(2);
        }

        // 100% combo

        if (!bits[3] && comboPercent > 0.999f)
        {
            // A threshold above 0.999 counts as a full combo.
            bits[3] = true;
            AddStar(3);
        }

        // 98% score

        if (!bits[4] && scorePercent >= 0.98f)
        {
            bits[4] = true;
            AddStar(4);
        }

        // Apply and save
        MapStarsDict[(string)song] = IntFromBitArray(bits);
        // The map holds the new bits before listeners are notified and the data is saved. For
        // example, a first clear with 92% accuracy stores 3.
        OnStarsChanged?.Invoke();

        Save();
    }

    /// <summary>Add stars to the count</summary>
    public static void AddStars(int amount)
    {
        // Granted stars raise both the spendable count and the lifetime total.
        AvailableStars += amount;
        TotalStars += amount;
        OnStarsChanged?.Invoke();

        Save();
    }

    /// <summary>Remove stars from count. DOES NOT ACTUALLY SPEND, REMOVES IRREVERSIBLY</summary>
    public static void RemoveStars(int amount)
    {
        // Only the spendable count drops; TotalStars keeps its value.
        AvailableStars -= amount;
        OnStarsChanged?.Invoke();

        Save();
    }

    public static bool CanAfford(int cost)
    {
        return AvailableStars >= cost;
    }

    #endregion

    #region Getting Stars

    /// <returns>Int1 is the current star count. Int2 is the maximum objective count</returns>
    public static (int, int) GetStarCount(Song song)
    {
        // The song is turned into a string through its cast, and that string is the dictionary
        // key.
        if (MapStarsDict.ContainsKey((string)song))
        {
            BitArray bits = StarsBitArray(MapStarsDict[(string)song]);

            int counter = 0;

            // Only bits 0 to 4 are counted, each worth starMultiplier. For example, a stored 3
            // with a multiplier of 2 gives (4, 10).
            for (int i = 0; i < 5; i++) // 5 represents the amount of objectives
            {
                if (bits[i])
                {
                    counter += song.starMultiplier;
                }
            }

            return (counter, (5 * song.starMultiplier));
        }
        else
        {
            return (0, (5 * song.starMultiplier));
        }
    }
    
    /// <returns>BitArray of the song data. Check documentation inside the class for information about what index is what objective</returns>
    public static BitArray GetStars(Song song)
    {
        if (MapStarsDict.ContainsKey((string)song))
        {
            return StarsBitArray(MapStarsDict[(string)song]);
        }
        else
        {
            // A song with no record gives five clear bits, so callers can read indices 0 to 4
            // either way.
            return new BitArray(new bool[5]);
        }
    }
}
#endregion
