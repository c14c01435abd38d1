/*
 * Base asset for every achievement. It holds display data and the star reward, plus achieved and
 * claimed flags that are kept out of asset serialization and are instead saved and loaded by
 * displayName through AchievementSaveSystem.
 */
using System;
using UnityEngine;

public abstract class Achievement : ScriptableObject
{
	public string displayName;

	public string description;

	public int starReward = 5;

	public Sprite achievedIcon;

	public Sprite unachievedIcon;

	public bool canBeAchievedInTutorial;

	[NonSerialized]
	public bool achieved;

	[NonSerialized]
	public bool claimed;

	public abstract bool CompletionCondition();

	public virtual void SaveProgress()
	{
		AchievementSaveSystem.UpdateAchievementProgress(displayName, achieved, claimed, 0);
	}

	public virtual void LoadProgress()
	{
		// The stored progress number is discarded, and SaveProgress always writes 0 for it.
		var (savedAchieved, savedClaimed, _) = AchievementSaveSystem.GetAchievementProgress(displayName);
		achieved = savedAchieved;
		claimed = savedClaimed;
	}

	protected virtual void CompleteAchievement()
	{
		achieved = true;
		claimed = false;
		SaveProgress();
	}

	public void ResetProgress()
	{
		achieved = false;
		claimed = false;
		AchievementSaveSystem.UpdateAchievementProgress(displayName, achieved, claimed, 0);
	}
}
