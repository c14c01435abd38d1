/*
 * Base for achievements completed by an outside event rather than by map hooks. Completion sets
 * and saves achieved only once, then asks the registered manager to show it, which requires
 * achievementManager to be set first.
 */
using System;
using UnityEngine;

public abstract class CustomEventAchievement : Achievement
{
	public int sceneIndex = 2;

	[NonSerialized]
	public AchievementManager achievementManager;

	public abstract void RegisterEvents();

	public abstract void UnRegisterEvents();

	public override bool CompletionCondition()
	{
		return achieved;
	}

	protected override void CompleteAchievement()
	{
		if (!achieved)
		{
			achieved = true;
			SaveProgress();
			achievementManager.TryCompleting(this);
		}
	}
}
