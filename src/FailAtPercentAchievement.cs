/*
 * Grants the achievement when a map is failed at or above a completion threshold.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FailAtPercentAchievement", menuName = "ScriptableObjects/Achievements/FailAtPercentAchievement")]
public class FailAtPercentAchievement : Achievement, IFailAchievement
{
    [SerializeField]
    private float minCompletionPercent = 99f;

    public override bool CompletionCondition()
    {
        return achieved;
    }

    public void OnMapFail(Song song, float completionPercent)
    {
        // Each fail overwrites the flag: 99.5 against the default 99 sets it, and 98 clears it.
        achieved = completionPercent >= minCompletionPercent;
    }
}
