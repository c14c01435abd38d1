/*
 * Sends the current score to the leaderboard server under the chosen username in lower case, then
 * loads scene 0 after half a second. The username stays "player" until SetUsername is called.
 */
using UnityTemplateProjects;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LeaderboardSendEntry : MonoBehaviour
{
    [SerializeField] private ScoreManager scoreManager = null;
    [SerializeField] private CoroutineLeaderboardServerBridge leaderboard = null;
    private string username = "player";
    public void SetUsername(string newName)
    {
        username = newName;
    }
    public void SendScore()
    {
        leaderboard.SendUserValue(username.ToLowerInvariant(), ScoreManager.score, () =>
        {
            Debug.Log("Sent scoreValue!");
        }, () => 
        {
            Debug.LogError("Error sending scoreValue");
        });

        // The scene load is scheduled apart from the send callbacks, so it runs whether or not the
        // send has finished.
        WaitUtils.Wait(0.5f, false, () => 
        {
            SceneManager.LoadScene(0);
        });
    }
}
