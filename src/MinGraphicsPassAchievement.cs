/*
 * Grants the achievement on finishing a map only when blur, every particle option and special
 * section effects are off and bloom is below 0.31.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MinGraphicsPassAchievement", menuName = "ScriptableObjects/Achievements/MinGraphicsPassAchievement")]
public class MinGraphicsPassAchievement : Achievement, IMapEndAchievement
{
    public override bool CompletionCondition()
    {
        return achieved;
    }

    public void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent)
    {
        // Any one of these settings returns without granting: bloom at 0.3 passes, while 0.31
        // blocks.
        if (PlayerPreferences.Blur ||
            PlayerPreferences.BloomAmount >= 0.31f ||
            PlayerPreferences.NoteParticles ||
            PlayerPreferences.SongParticles ||
            PlayerPreferences.AmbientParticles ||
            PlayerPreferences.SpecialSectionEffects) return;

        achieved = true;
    }
}
