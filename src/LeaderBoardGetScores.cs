/*
 * Requests the first ten leaderboard entries each time it is enabled and writes them into a text
 * field as name and score lines, logging a warning if the request fails.
 */
using TMPro;
using UnityEngine;

public class LeaderBoardGetScores : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI rankingsText = null;
    [SerializeField] private CoroutineLeaderboardServerBridge leaderboard = null;

    private void OnEnable()
    {
        leaderboard.RequestEntries(0, 10, UpdateUI ,
            () =>
            {
                Debug.LogWarning("Fetching scores failed!");
            });
    }

    private void UpdateUI(System.Collections.Generic.List<LeaderboardEntry> entries)
    {
        string line = "";

        foreach (LeaderboardEntry e in entries)
			line += string.Format("{0} - {1:0000000}\n", e.name, e.GetValueAsInt() );

		rankingsText.text = line;
	}

}
