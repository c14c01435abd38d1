/// <summary>
/// Implementers receive the song when a map starts.
/// </summary>
public interface IMapStartAchievement
{
    void OnMapStart(Song song);
}
