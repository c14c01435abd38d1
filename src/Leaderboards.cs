/*
 * Static helpers over the GameJolt score API. They submit a score under the lowercased nickname,
 * fetch a table's top scores, or fetch entries for this nickname. Every method defaults to the
 * same table ID.
 */
using System;
using GameJolt.API.Objects;
using UnityEngine;
using Steamworks;

public static class Leaderboards
{
	private static string nickname => PlayerPreferences.Nickname.ToLowerInvariant();
	
	public static void SendScore(int scoreValue, string extraData, int tableID = 692893)
	{
		// The score's display text is just the number as a string. A failed submission only logs
		// an error.
		GameJolt.API.Scores.Add(scoreValue, scoreValue.ToString(), nickname, tableID, extraData, success => 
		{
			if(!success)
				Debug.LogError("Couldn't submit new scoreValue");
		});
	}

	public static void FetchScores(Action<Score[]> callback, int tableID = 692893, int scoreLimit = 50) => GameJolt.API.Scores.Get(callback, tableID, scoreLimit, false);
	
	public static void FetchPlayerHighscore(Action<Score[]> callback, int tableID = 692893) => GameJolt.API.Scores.Get(nickname, callback, tableID, 10);
}
