/*
 * Completes once at least minCount of the seven GameModifiers flags are on when a map finishes.
 * The count is taken only at finish. Once the achievement is set, later finishes skip the recount,
 * so it stays achieved.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ModCountAchievement", menuName = "ScriptableObjects/Achievements/ModCountAchievement")]
public class ModCountAchievement : Achievement, IMapEndAchievement
{
	[SerializeField]
	private int minCount = 5;

	public void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent)
	{
		if (!base.achieved)
		{
			achieved = CountMods() >= minCount;
		}
	}

	/// <summary>
	/// Adds one for each enabled modifier flag, giving a result from 0 to 7.
	/// </summary>
	private static int CountMods()
	{
		int count = 0;
		if (GameModifiers.NoFail)
		{
			count++;
		}
		if (GameModifiers.Drowsy)
		{
			count++;
		}
		if (GameModifiers.Rapid)
		{
			count++;
		}
		if (GameModifiers.NoHold)
		{
			count++;
		}
		if (GameModifiers.Easy)
		{
			count++;
		}
		if (GameModifiers.Rough)
		{
			count++;
		}
		if (GameModifiers.Reflection)
		{
			count++;
		}
		return count;
	}

	public override bool CompletionCondition()
	{
		return achieved;
	}
}
