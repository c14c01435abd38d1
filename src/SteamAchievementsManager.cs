/*
 * Keeps Steam achievements in step with the local ones. Each local completion is pushed to Steam,
 * and the static helpers let the manager treat Steam's state as deciding when the Steam API is up,
 * falling back to local state otherwise.
 */
using Steamworks;
using UnityEngine;

public class SteamAchievementsManager : MonoBehaviour
{
	[SerializeField]
	private AchievementManager achievementManager;

	private void Awake()
	{
		achievementManager.OnAchievementComplete += CompleteSteamAchievement;
	}

	private void OnDestroy()
	{
		achievementManager.OnAchievementComplete -= CompleteSteamAchievement;
	}

	private void CompleteSteamAchievement(Achievement achievement)
	{
		if (!SteamManager.Initialized)
		{
			return;
		}
		// Unlocks and stores only when Steam knows the name and still reports it as locked.
		if (SteamUserStats.GetAchievement(achievement.displayName, out var pbAchieved) && !pbAchieved)
		{
			SteamUserStats.SetAchievement(achievement.displayName);
			SteamUserStats.StoreStats();
		}
	}

	private void ClearAchievement(Achievement achievement)
	{
		if (SteamManager.Initialized && SteamUserStats.GetAchievement(achievement.displayName, out var _))
		{
			SteamUserStats.ClearAchievement(achievement.displayName);
		}
	}

	public static bool SteamAchieved(Achievement achievement)
	{
		if (!SteamManager.Initialized)
		{
			// When Steam is down or the name is unknown, this reports achieved, leaving the local
			// flag to decide.
			return true;
		}
		if (SteamUserStats.GetAchievement(achievement.displayName, out var pbAchieved))
		{
			return pbAchieved;
		}
		return true;
	}

	public static void ValidateSteamAchievement(Achievement achievement)
	{
		// A local achievement that Steam reports as locked is reset to unachieved and unclaimed,
		// and that reset is saved.
		if (SteamManager.Initialized && SteamUserStats.GetAchievement(achievement.displayName, out var pbAchieved) && !pbAchieved && achievement.achieved)
		{
			achievement.ResetProgress();
		}
	}
}
