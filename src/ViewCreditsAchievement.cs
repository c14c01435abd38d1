/*
 * Completes when the credits are opened. It hooks the open event of the first Credits object
 * found, inactive ones included, and later unhooks from that same stored instance.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "ViewCredits", menuName = "ScriptableObjects/Achievements/ViewCreditsAchievement")]
public class ViewCreditsAchievement : CustomEventAchievement
{
	[NonSerialized]
	private Credits credits;

	public override void RegisterEvents()
	{
		credits = UnityEngine.Object.FindObjectOfType<Credits>(includeInactive: true);
		credits.OnOpenCredits += CompleteAchievement;
	}

	public override void UnRegisterEvents()
	{
		credits.OnOpenCredits -= CompleteAchievement;
	}
}
