/// <summary>
/// Implementers receive the song with accuracy, combo and score percents when a map finishes.
/// </summary>
public interface IMapEndAchievement
{
    void OnMapFinished(Song song, float accPercent, float comboPercent, float scorePercent);
}
