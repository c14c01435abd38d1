/// <summary>
/// Implementers receive the song and its completion percent when a map fails.
/// </summary>
public interface IFailAchievement
{
    void OnMapFail(Song song, float completionPercent);
}
