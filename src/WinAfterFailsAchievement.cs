/*
 * Completes when a map is finished after failing it at least minFailCount times. Fails are counted
 * per song: starting a different song from the last one played resets the count to zero.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WinAfterFailsAchievement", menuName = "ScriptableObjects/Achievements/WinAfterFailsAchievement")]
public class WinAfterFailsAchievement : Achievement, IMapStartAchievement, IFailAchievement, IMapEndAchievement
{
	[SerializeField]
	private int minFailCount;

	private Song lastPlayedSong;

	private int failCount;

	public override bool CompletionCondition()
	{
		return achieved;
	}

	public void OnMapStart(Song song)
	{
		if (song != lastPlayedSong)
		{
			failCount = 0;
		}
		lastPlayedSong = song;
	}

	public void OnMapFail(Song song, float completionPercent)
	{
		failCount++;
	}

	public void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent)
	{
		// Overwrites achieved rather than only setting it, and with minFailCount at 0 any finish
		// completes it.
		achieved = failCount >= minFailCount;
	}
}
