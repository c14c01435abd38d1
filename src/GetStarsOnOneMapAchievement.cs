/*
 * When a map ends, converts the song's star count to main stars and grants the achievement when
 * they reach minStars.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GetStarsOnOneMapAchievement", menuName = "ScriptableObjects/Achievements/GetStarsOnOneMapAchievement")]
public class GetStarsOnOneMapAchievement : Achievement, IMapEndAchievement
{
    [SerializeField]
    private int minStars = 5;
    public override bool CompletionCondition()
    {
        return achieved;
    }

    public void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent)
    {
        (int totalStars, int extraStars) = StarSystem.GetStarCount(song);
        // Integer division: 12 total stars with a multiplier of 2 gives 6, which meets the default
        // 5.
        int mainStars = totalStars / song.starMultiplier;
        achieved = mainStars >= minStars;
    }
}
