/*
 * Keeps the player's chosen skin address for each slot and a bitmask of unlocked skins for each
 * slot, stored as indented JSON in a file under the persistent data path. Both dictionaries load
 * lazily the first time either property is read. Each change made through AddUnlock or
 * SetLoadoutSlot rewrites the whole file.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class CosmeticsManager
{
    /// <summary>
    /// Set at the start of Load, so the file is read at most once per run even though both property
    /// getters check it.
    /// </summary>
    private static bool loaded = false;
    private static Dictionary<PlayerSkin.SkinSlot, string> _skinLoadout;
    private static Dictionary<PlayerSkin.SkinSlot, string> SkinLoadout
    {
        get
        {
            if (!loaded) Load();
            return _skinLoadout;
        }
        set { _skinLoadout = value; }
    }
    private static Dictionary<PlayerSkin.SkinSlot, int> _skinUnlocks;
    private static Dictionary<PlayerSkin.SkinSlot, int> SkinUnlocks
    {
        get
        {
            if (!loaded) Load();
            return _skinUnlocks;
        }
        set { _skinUnlocks = value; }
    }

    private static string filePath => Application.persistentDataPath + "/Loadout.savedata";

    private static void Load()
    {
        loaded = true;

        // With no save file yet, both maps start empty, so every slot reads as its default skin
        // with nothing unlocked.
        if (!System.IO.File.Exists(filePath))
        {
            SkinLoadout = new Dictionary<PlayerSkin.SkinSlot, string>();
            SkinUnlocks = new Dictionary<PlayerSkin.SkinSlot, int>();
            return;
        }

        string fileContents = System.IO.File.ReadAllText(filePath);
        SaveData saveData = JsonConvert.DeserializeObject<SaveData>(fileContents);

        SkinLoadout = saveData.loadout;
        SkinUnlocks = saveData.unlocks;   
    }

    private static void Save()
    {
        SaveData saveData = new SaveData()
        {
            loadout = SkinLoadout,
            unlocks = SkinUnlocks
        };

        string json = JsonConvert.SerializeObject(saveData, Formatting.Indented);

        System.IO.File.WriteAllText(filePath, json);
    }

    public static int GetUnlocks(PlayerSkin.SkinSlot slot)
    {
        if(SkinUnlocks.ContainsKey(slot))
            return SkinUnlocks[slot];
        return 0;
    }

    /// <summary>
    /// Each slot's value is a bitmask where bit n marks skin index n as unlocked. For example,
    /// unlocking index 3 adds 2^3 = 8, so a slot holding 1 (index 0) becomes 9.
    /// </summary>
    public static void AddUnlock(PlayerSkin.SkinSlot slot, int skinIndex)
    {
        if(!SkinUnlocks.ContainsKey(slot))
        {
            SkinUnlocks.Add(slot, (int)Mathf.Pow(2, skinIndex));
        }
        else
        {
            SkinUnlocks[slot] += (int)Mathf.Pow(2, skinIndex);
        }
        Save();
    }

    /// <summary>
    /// Returns the live dictionary itself; ShopPreviewPanel copies it before making preview edits.
    /// </summary>
    public static Dictionary<PlayerSkin.SkinSlot, string> GetLoadout()
    {
        return SkinLoadout;
    }

    public static string GetLoadoutSlot(PlayerSkin.SkinSlot slot)
    {
        if(SkinLoadout.ContainsKey(slot))
            return SkinLoadout[slot];
        // An empty string stands for the slot's default skin, the same value SkinShopTab saves
        // when the default is chosen.
        return "";
    }

    public static void SetLoadoutSlot(PlayerSkin.SkinSlot slot, string skinAddress)
    {
        if(!SkinLoadout.ContainsKey(slot))
        {
            SkinLoadout.Add(slot, skinAddress);
        }
        else
        {
            SkinLoadout[slot] = skinAddress;
        }
        Save();
    }

    struct SaveData
    {
        public Dictionary<PlayerSkin.SkinSlot, string> loadout;
        public Dictionary<PlayerSkin.SkinSlot, int> unlocks;
    }
}
