/*
 * Keeps each achievement's achieved, claimed and progress values in a dictionary keyed by name.
 * The dictionary is read from a JSON file in persistentDataPath on first access, and the whole
 * file is rewritten after every update.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class AchievementSaveSystem
{
	private static bool loaded = false;

	private static Dictionary<string, (bool achieved, bool claimed, int achievementProgress)> _achievements;

	private static string filePath => Application.persistentDataPath + "/Achievements.savedata";

	private static Dictionary<string, (bool achieved, bool claimed, int achievementProgress)> Achievements
	{
		get
		{
			if (!loaded)
			{
				Load();
			}
			return _achievements;
		}
		set
		{
			_achievements = value;
		}
	}

	private static void Load()
	{
		loaded = true;
		if (!File.Exists(filePath))
		{
			// Without a file the table starts empty, and the file is first written on the first
			// update.
			Achievements = new Dictionary<string, (bool achieved, bool claimed, int achievementProgress)>();
			return;
		}
		// Newtonsoft writes the tuples as Item1, Item2 and Item3, so the element names are not
		// stored in the file.
		Achievements = JsonConvert.DeserializeObject<Dictionary<string, (bool achieved, bool claimed, int achievementProgress)>>(File.ReadAllText(filePath));
	}

	private static void Save()
	{
		string value = JsonConvert.SerializeObject(Achievements, Formatting.Indented);
		File.WriteAllText(filePath, value);
	}

	public static void UpdateAchievementProgress(string achievementName, bool achieved, bool claimed, int achievementProgress)
	{
		// A new name is added and an existing one is overwritten; either way the whole file is
		// saved again.
		if (!Achievements.ContainsKey(achievementName))
		{
			Achievements.Add(achievementName, (achieved, claimed, achievementProgress));
			Save();
			return;
		}
		Achievements[achievementName] = (achieved, claimed, achievementProgress);
		Save();
	}

	public static (bool achieved, bool claimed, int achievementProgress) GetAchievementProgress(string achievementName)
	{
		if (Achievements.ContainsKey(achievementName))
		{
			return Achievements[achievementName];
		}
		// An unknown name reads as not achieved, not claimed, with progress 0.
		return (false, false, 0);
	}
}
